/*
 * Chooses how dates are written: ISO 8601 or the Microsoft /Date()/ form.
 */
namespace Newtonsoft.Json
{
    public enum DateFormatHandling
    {
        IsoDateFormat,
        MicrosoftDateFormat
    }
}
