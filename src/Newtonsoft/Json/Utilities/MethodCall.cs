/*
 * Internal delegate that calls a method on a target with a params argument array.
 */
namespace Newtonsoft.Json.Utilities
{
    internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
