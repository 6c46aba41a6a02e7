/*
 * Chooses whether line information is recorded when loading LINQ-to-JSON objects.
 */
namespace Newtonsoft.Json.Linq
{
    public enum LineInfoHandling
    {
        Ignore,
        Load
    }
}
