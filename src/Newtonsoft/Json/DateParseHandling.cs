/*
 * Controls whether date-like JSON strings are read as strings, DateTime or DateTimeOffset.
 */
using System;

namespace Newtonsoft.Json
{
    public enum DateParseHandling
    {
        None,
        DateTime,
        DateTimeOffset
    }
}
