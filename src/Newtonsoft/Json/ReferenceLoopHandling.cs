/*
 * Decides what serialization does on a reference loop: throw, skip the member, or serialize it
 * anyway.
 */
namespace Newtonsoft.Json
{
    public enum ReferenceLoopHandling
    {
        Error,
        Ignore,
        Serialize
    }
}
