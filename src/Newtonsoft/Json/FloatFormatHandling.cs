/*
 * Controls how NaN and infinity are written: as strings, as bare symbols, or as the type's default
 * value.
 */
using System;

namespace Newtonsoft.Json
{
    public enum FloatFormatHandling
    {
        String,
        Symbol,
        DefaultValue
    }
}
