/*
 * Delegate storing one unmatched JSON key and its value onto the target object.
 */
namespace Newtonsoft.Json.Serialization
{
    public delegate void ExtensionDataSetter(object o, string key, object? value);
}
