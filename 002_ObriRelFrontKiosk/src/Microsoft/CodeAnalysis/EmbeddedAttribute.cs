/*
 * Declares a sealed internal attribute with no members of its own.
 */
namespace Microsoft.CodeAnalysis
{
    using System;


    internal sealed class EmbeddedAttribute : Attribute { }
}
