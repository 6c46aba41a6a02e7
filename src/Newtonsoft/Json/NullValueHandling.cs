/*
 * Chooses whether null members are written; CatalogueStore.Save uses Ignore to leave them out.
 */
namespace Newtonsoft.Json
{
    public enum NullValueHandling
    {
        Include,
        Ignore
    }
}
