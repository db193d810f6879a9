/*
 * Declares internal attribute types: a marker attribute with no data in Microsoft.CodeAnalysis,
 * and two attributes in System.Runtime.CompilerServices that carry nullability flags as bytes. One
 * of the two holds a flag for a whole context, and the other holds flags per annotated item.
 * Because they are internal, they are visible only inside this assembly.
 */
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.CodeAnalysis
{
  internal sealed class EmbeddedAttribute : Attribute
  {
    public EmbeddedAttribute()
    {
    }
  }
}
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag is wrapped in a one-element array so that both constructors leave
        /// NullableFlags in the same shape.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            NullableFlags = new[] { flag };
        }

        public NullableAttribute(byte[] flags)
        {
            // The array is stored as given rather than copied, so later changes made by the caller
            // show through.
            NullableFlags = flags;
        }
    }
}
