/*
 * Internal, non-inherited IsReadOnlyAttribute that may be placed on classes, structs, fields and
 * parameters.
 */
using System;

namespace System.Runtime.CompilerServices {
    [AttributeUsage(
        AttributeTargets.Class | 
        AttributeTargets.Struct | 
        AttributeTargets.Field | 
        AttributeTargets.Parameter, 
        Inherited = false
    )]
    internal sealed class IsReadOnlyAttribute : Attribute {}
}
