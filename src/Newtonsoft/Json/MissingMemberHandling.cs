/*
 * Chooses whether unknown JSON members are ignored or raise an error; CatalogueStore.Load uses
 * Ignore.
 */
namespace Newtonsoft.Json
{
    public enum MissingMemberHandling
    {
        Ignore,
        Error
    }
}
