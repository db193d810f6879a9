/*
 * Registers loyalty operations on the base recipient in one of two ways. One way scans every
 * loaded assembly for concrete ILoyaltyExternalOperationsProcessor classes and registers their
 * public methods, naming each by the OperationAttribute on the interface method of the same name.
 * The other way registers the entries of a given LoyaltyExternalOperations. Both ways close the
 * base class's generic RegisterExternalOperations at runtime over the handler's parameter and
 * return types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Get.Component.ExternalOperations.Models;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using Resto.Front.Api;

namespace Get.Component.KioskExternalOperations.Models.Loyalty
{
    public class BrirariaLoyaltyPlugin : BrirariaRecipient
    {
        /// <summary>
        /// The plugin type string is the Loyalty enum member name.
        /// </summary>
        internal BrirariaLoyaltyPlugin(string brirariaName)
            : base(brirariaName, $"{ExternalServicePluginType.Loyalty}")
        {
        }

        internal void RegisterAllExternalOperations()
        {
            // Every public method of a matching class, other than those declared on object, must
            // have an attributed interface method of the same name; otherwise the dictionary
            // lookups below throw KeyNotFoundException.
            var methodNames = GetMethodNameByOperationName();
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                var types = ExternalOperationsReflectionHelper.GetLoadableTypes(assembly);
                foreach (var type in types)
                {
                    if (!type.IsClass
                        || type.IsAbstract
                        || !typeof(ILoyaltyExternalOperationsProcessor).IsAssignableFrom(type))
                    {
                        continue;
                    }

                    var methods = type.GetMethods()
                        .Where(m => m.DeclaringType != typeof(object));
                    foreach (var method in methods)
                    {
                        var notImplementedAttribute = method.GetCustomAttribute<MethodNotImplementedAttribute>();
                        if (notImplementedAttribute != null)
                        {
                            PluginContext.Log.Warn($"External operation with name: {methodNames[method.Name]} will be ignored, because it is not implemented");
                            continue;
                        }

                        // Each method gets its own new instance, so the class needs a public
                        // parameterless constructor and its methods share no instance state.
                        var @delegate = CreateOperationDelegate(method, Activator.CreateInstance(type));
                        // The first parameter is the request type. The delegate type only matches
                        // Func<K, V> for methods with exactly one parameter and a non-void return.
                        var parameterType = method.GetParameters()[0].ParameterType;
                        var returnType = method.ReturnType;

                        var registerMethod = typeof(BrirariaRecipient)
                            .GetMethod(nameof(RegisterExternalOperations), BindingFlags.Public | BindingFlags.Instance)
                            .MakeGenericMethod(parameterType, returnType);

                        registerMethod.Invoke(this, new object[] { methodNames[method.Name], @delegate });
                    }
                }
            }
        }

        /// <summary>
        /// Registers each named operation of the given processor.
        /// </summary>
        internal void RegisterAllExternalOperations(LoyaltyExternalOperations externalOperations)
        {
            // Each Key is the operation name. The delegate's Invoke signature supplies the type
            // arguments: for a Func<A, B>, Invoke takes A and returns B, so
            // RegisterExternalOperations<A, B> is called.
            foreach (var operation in externalOperations.Operations)
            {
                var invoke = operation.Value.GetType().GetMethod("Invoke");
                typeof(BrirariaRecipient)
                    .GetMethod(nameof(RegisterExternalOperations), BindingFlags.Public | BindingFlags.Instance)
                    .MakeGenericMethod(invoke.GetParameters()[0].ParameterType, invoke.ReturnType)
                    .Invoke(this, new object[] { operation.Key, operation.Value });
            }
        }

        /// <summary>
        /// Add throws ArgumentException if two attributed interface methods share a name, such as
        /// overloads.
        /// </summary>
        private Dictionary<string, string> GetMethodNameByOperationName()
        {
            var methodNamesByOperationName = new Dictionary<string, string>();
            var methods = typeof(ILoyaltyExternalOperationsProcessor).GetMethods();
            foreach (var method in methods)
            {
                var attribute = method.GetCustomAttribute<OperationAttribute>();
                if (attribute != null)
                {
                    methodNamesByOperationName.Add(method.Name, attribute.OperationName);
                }
            }

            return methodNamesByOperationName;
        }

        /// <summary>
        /// The delegate type is built from the parameter types followed by the return type. For
        /// example, a method taking X and returning Y gives Func&lt;X, Y&gt;.
        /// </summary>
        private Delegate CreateOperationDelegate(MethodInfo method, object target)
        {
            var methodParametersTypes = method.GetParameters()
                .Select(p => p.ParameterType)
                .ToList();

            methodParametersTypes.Add(method.ReturnType);

            var delegateType = Expression.GetDelegateType(methodParametersTypes.ToArray());

            return method.CreateDelegate(delegateType, target);
        }
    }
}
