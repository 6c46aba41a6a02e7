/*
 * Controls DateTime conversion: to local, to UTC, unspecified, or keep the value's own kind.
 */
namespace Newtonsoft.Json
{
    public enum DateTimeZoneHandling
    {
        Local,
        Utc,
        Unspecified,
        RoundtripKind
    }
}
