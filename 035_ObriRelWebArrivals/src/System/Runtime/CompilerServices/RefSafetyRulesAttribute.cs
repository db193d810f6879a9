/*
 * An internal module-level attribute holding a single integer version number, allowed at most once
 * per module and not inherited.
 */
using System;
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int Version)
        { this.Version = Version; }
    }
}
