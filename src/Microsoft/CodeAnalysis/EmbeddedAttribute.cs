/*
 * Internal marker attribute for classes, structs, enums, interfaces and delegates; it can be
 * applied at most once and is not inherited.
 */
using Microsoft.CodeAnalysis;
using System;

namespace Microsoft.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class EmbeddedAttribute : Attribute { }
}
