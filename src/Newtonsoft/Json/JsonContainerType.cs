/*
 * Internal tag for the JSON container currently open: none, object, array or constructor.
 */
using System;

namespace Newtonsoft.Json
{
    internal enum JsonContainerType
    {
        None,
        Object,
        Array,
        Constructor
    }
}
