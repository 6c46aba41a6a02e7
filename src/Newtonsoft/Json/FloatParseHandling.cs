/*
 * Chooses whether JSON floating-point numbers are read as double or as decimal.
 */
using System;

namespace Newtonsoft.Json
{
    public enum FloatParseHandling
    {
        Double,
        Decimal
    }
}
