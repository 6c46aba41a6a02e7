/*
 * Delegate called on a serialization error with the object, its context and ErrorContext.
 */
using System.Runtime.Serialization;

namespace Newtonsoft.Json.Serialization
{
    public delegate void SerializationErrorCallback(object o, StreamingContext context, ErrorContext errorContext);
}
