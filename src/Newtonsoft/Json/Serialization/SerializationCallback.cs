/*
 * Delegate for serialization lifecycle hooks, receiving the object and its StreamingContext.
 */
using System.Runtime.Serialization;

namespace Newtonsoft.Json.Serialization
{
    public delegate void SerializationCallback(object o, StreamingContext context);
}
