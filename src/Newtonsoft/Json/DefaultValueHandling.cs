/*
 * Flags enum; IgnoreAndPopulate (3) combines Ignore (1) and Populate (2) for default-valued
 * members.
 */
using System;

namespace Newtonsoft.Json
{
    [Flags]
    public enum DefaultValueHandling
    {
        Include = 0,
        Ignore = 1,
        Populate = 2,
        IgnoreAndPopulate = 3
    }
}
