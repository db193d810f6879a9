/*
 * Reflection helpers for wiring operation methods. They map each attributed method's name to its
 * operation name, bind a method to an instance as a typed delegate, list the loadable types of an
 * assembly, and test whether a method implements a given interface. Callers can scan types, filter
 * methods through the interface check, and then build delegates for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Get.Component.KioskExternalOperations.Attributes;

namespace Get.Component.KioskExternalOperations
{
    internal static class ExternalOperationsReflectionHelper
    {
        internal static Dictionary<string, string> GetMethodNameByOperationName(Type brirariaOperationsType)
        {
            var dictionary = new Dictionary<string, string>();

            foreach (var m in brirariaOperationsType.GetMethods())
            {
                if (m.GetCustomAttribute<OperationAttribute>() is { } attribute)
                {
                    // GetMethods returns public methods, inherited ones included, so two
                    // attributed overloads that share a name make Add throw ArgumentException.
                    dictionary.Add(m.Name, attribute.OperationName);
                }
            }

            return dictionary;
        }

        internal static Delegate CreateOperationDelegate(MethodInfo method, object target)
        {
            var types = method.GetParameters()
                .Select(p => p.ParameterType)
                .ToList();

            // GetDelegateType takes the last type as the return type. For example, a method
            // (string) returning bool gives Func<string,bool>, and a void method (int) gives
            // Action<int>.
            types.Add(method.ReturnType);

            var delegateInvokeMethodType = Expression.GetDelegateType(types.ToArray());

            return method.CreateDelegate(delegateInvokeMethodType, target);
        }

        /// <summary>
        /// The types of an assembly that load; an assembly with types whose dependencies are
        /// missing gives the rest instead of failing the scan.
        /// </summary>
        internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that failed to load appear as null entries in e.Types, so filtering them
                // out keeps only the usable ones.
                return e.Types.Where(t => t != null);
            }
        }

        internal static bool IsMethodFromBrirariaInterface(Type implementingType, MethodInfo method, Type interfaceType)
        {
            // GetInterfaceMap throws if implementingType does not implement interfaceType. Because
            // TargetMethods holds the implementing type's MethodInfos, the method passed in must
            // come from implementingType.
            return implementingType.GetInterfaceMap(interfaceType)
                .TargetMethods.Contains(method);
        }
    }
}
