/*
 * Decides what loading does with a repeated property name: replace the earlier value, ignore the
 * repeat, or throw.
 */
namespace Newtonsoft.Json.Linq
{
    public enum DuplicatePropertyNameHandling
    {
        Replace,
        Ignore,
        Error
    }
}
