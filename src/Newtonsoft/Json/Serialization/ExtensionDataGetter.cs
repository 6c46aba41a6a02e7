/*
 * Delegate returning an object's extra key/value pairs to be written during serialization.
 */
using System.Collections.Generic;

namespace Newtonsoft.Json.Serialization
{
    public delegate IEnumerable<KeyValuePair<object, object?>> ExtensionDataGetter(object o);
}
