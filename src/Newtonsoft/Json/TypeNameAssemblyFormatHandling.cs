/*
 * Chooses whether written type names carry the simple or the full assembly name.
 */
namespace Newtonsoft.Json
{
    public enum TypeNameAssemblyFormatHandling
    {
        Simple,
        Full
    }
}
