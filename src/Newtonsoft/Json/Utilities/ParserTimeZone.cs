/*
 * Internal tag for a parsed time zone: unspecified, UTC, or a local offset west or east of UTC.
 */
namespace Newtonsoft.Json.Utilities
{
    internal enum ParserTimeZone
    {
        Unspecified,
        Utc,
        LocalWestOfUtc,
        LocalEastOfUtc
    }
}
