/*
 * Flags enum; All (3) combines Objects (1) and Arrays (2) for reference preservation.
 */
using System;

namespace Newtonsoft.Json
{
    [Flags]
    public enum PreserveReferencesHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        All = 3
    }
}
