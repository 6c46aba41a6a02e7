/*
 * Flags enum for merging: Ignore (0) skips null values, and Merge (1) copies them over.
 */
using System;

namespace Newtonsoft.Json.Linq
{
    [Flags]
    public enum MergeNullValueHandling
    {
        Ignore = 0,
        Merge = 1
    }
}
