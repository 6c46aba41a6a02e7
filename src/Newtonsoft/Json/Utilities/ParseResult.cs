/*
 * Outcome codes for internal parsing helpers: none, success, overflow or invalid.
 */
namespace Newtonsoft.Json.Utilities
{
    internal enum ParseResult
    {
        None,
        Success,
        Overflow,
        Invalid
    }
}
