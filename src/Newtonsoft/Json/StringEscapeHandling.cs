/*
 * Chooses which characters are escaped in strings: the default set, also non-ASCII, or also HTML
 * characters.
 */
namespace Newtonsoft.Json
{
    public enum StringEscapeHandling
    {
        Default,
        EscapeNonAscii,
        EscapeHtml
    }
}
