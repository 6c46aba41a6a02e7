/*
 * Chooses compact output (None) or indented output; CatalogueStore.Save uses None.
 */
namespace Newtonsoft.Json
{
    public enum Formatting
    {
        None,
        Indented
    }
}
