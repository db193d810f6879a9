/*
 * Initializes the SQLitePCL native provider when the module loads, before any connection opens;
 * the attribute class is declared locally so the compiler finds it.
 */
using System;
using System.Runtime.CompilerServices;
using Get.Common.SqlLiteCache;

namespace Get.Common.SqlLiteCache
{
    internal static class SqliteInit
    {
        [ModuleInitializer]
        internal static void Init() => SQLitePCL.Batteries_V2.Init();
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
