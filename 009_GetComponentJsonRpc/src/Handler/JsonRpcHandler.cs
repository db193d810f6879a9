/*
 * Dispatches JSON-RPC 2.0 requests to methods found by reflection. The constructors gather public
 * methods that carry JsonRpcMethodAttribute, and Init rejects duplicate names and unsupported
 * parameter types, creates one shared instance per declaring class and stores each method under
 * its RPC name. ProcessMessageAsync optionally records connection data in RpcContext, parses the
 * request, binds named params through ConvertJsonElement, invokes the method and awaits Task
 * results, then serializes the result or an error as a response string. The GenerateRequestMessage
 * and Get*Info methods build and read messages for the sending side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading.Tasks;
using Get.Component.JsonRpc.Attributes;
using Get.Component.JsonRpc.Exceptions;
using Get.Component.JsonRpc.Messages;

namespace Get.Component.JsonRpc.Handler
{
    public class JsonRpcHandler : IDisposable
    {
        /// <summary>
        /// Keyed by RPC name with the default case-sensitive comparer, so "Ping" and "ping" are
        /// separate entries.
        /// </summary>
        private readonly Dictionary<string, RegisteredMethod> _registeredMethods = new Dictionary<string, RegisteredMethod>();
        /// <summary>
        /// Holds one instance per declaring type, keyed by the type's ToString text and reused by
        /// all its methods on every call. The value stays null while only static methods of that
        /// type have been seen.
        /// </summary>
        private readonly Dictionary<string, object> _classesInstances = new Dictionary<string, object>();

        public JsonRpcHandler(IEnumerable<Type> types)
        {
            // Only public methods are examined, so an attributed non-public method is not
            // registered.
            var methods = types
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                .Where(m => m.GetCustomAttribute<JsonRpcMethodAttribute>() != null);
            Init(methods);
        }

        /// <summary>
        /// Scans every type in the assembly, non-public ones included. Types that can't load here
        /// (WPF windows under Mono) are skipped.
        /// </summary>
        public JsonRpcHandler(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var methods = types
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                .Where(m => m.GetCustomAttribute<JsonRpcMethodAttribute>() != null);
            Init(methods);
        }

        private void Init(IEnumerable<MethodInfo> methods)
        {
            foreach (var method in methods)
            {
                var attr = method.GetCustomAttribute<JsonRpcMethodAttribute>();
                // Example: [JsonRpcMethod] on Ping registers "Ping", while [JsonRpcMethod("ping")]
                // registers "ping".
                var methodName = String.IsNullOrEmpty(attr.JsonMethodName) ? method.Name : attr.JsonMethodName;
                if (_registeredMethods.TryGetValue(methodName, out var registeredMethod))
                {
                    throw new DuplicatedRpcMethodException(
                        "Duplicated rpc method",
                        methodName,
                        new List<string>
                        {
                            registeredMethod.InstanceClassName,
                            method.DeclaringType.ToString()
                        });
                }

                var parameters = method.GetParameters();

                // Creates the instance for a new type, or replaces a stored null once an instance
                // method appears. For example, a static method seen first stores null, and a later
                // instance method of that type then gets a fresh object. Activator.CreateInstance
                // throws if the type has no public parameterless constructor.
                if (_classesInstances.TryGetValue(method.DeclaringType.ToString(), out var classInstance) == false ||
                    (classInstance == null && method.IsStatic == false))
                {
                    _classesInstances[method.DeclaringType.ToString()] = method.IsStatic
                        ? null
                        : Activator.CreateInstance(method.DeclaringType);
                }

                // Any parameter whose type is a Dictionary with object values fails registration
                // here, before any call. Other dictionary types are accepted.
                var unsupportedParam = parameters.FirstOrDefault(parameter =>
                        parameter.ParameterType.IsGenericType &&
                        parameter.ParameterType.GetGenericTypeDefinition() == typeof(Dictionary<,>) &&
                        parameter.ParameterType.GetGenericArguments()[1] == typeof(object));
                if (unsupportedParam != null)
                {
                    throw new UnsupportedRpcMethodParamException(
                        "Method cannot have a parameter of type Dictionary<TKey, object>.",
                        unsupportedParam.Name,
                        method.Name,
                        method.DeclaringType.ToString());
                }

                _registeredMethods[methodName] = (new RegisteredMethod
                {
                    InstanceClassName = method.DeclaringType.ToString(),
                    MethodInfo = method,
                    Parameters = parameters
                });
            }
        }

        /// <summary>
        /// The JSON literal null deserializes to null and is reported as ArgumentNullException,
        /// while malformed JSON throws JsonException. Params comes back as a JsonElement because
        /// the property is typed object.
        /// </summary>
        public (Guid requestId, string method, object pars) GetRequestInfo(string jsonMessage)
        {
            var request = JsonSerializer.Deserialize<JsonRpcRequest>(jsonMessage) ??
                          throw new ArgumentNullException("jsonMessage");
            return (request.Id, request.Method, request.Params);
        }

        /// <summary>
        /// Reads a response on the calling side. Result is likewise a JsonElement, and Error is
        /// null on success.
        /// </summary>
        public (Guid requestId, object result, JsonRpcError error) GetResponseInfo(string jsonMessage)
        {
            var response = JsonSerializer.Deserialize<JsonRpcResponse>(jsonMessage) ??
                           throw new ArgumentNullException("jsonMessage");
            return (response.Id, response.Result, response.Error);
        }

        public (Guid requestId, string message) GenerateRequestMessage(string method, Guid? requestId = null)
        {
            // A new Guid is made when none is given, and it is returned so the caller can match
            // the response id.
            requestId ??= Guid.NewGuid();
            var message = JsonSerializer.Serialize(new JsonRpcRequest(method, requestId.Value));
            return (requestId.Value, message);
        }

        public (Guid requestId, string message) GenerateRequestMessage<T>(string method, T requestParams,
            Guid? requestId = null)
            where T : class
        {
            requestId ??= Guid.NewGuid();
            // The receiving handler reads params as a JSON object keyed by parameter name.
            var message = JsonSerializer.Serialize(new JsonRpcRequest(method, requestParams, requestId.Value));
            return (requestId.Value, message);
        }

        public void SetConnectionId(Guid connectionId)
        {
            // The value is stored in an AsyncLocal, so it flows into code awaited from here. A
            // value set inside an async method does not flow back to that method's caller.
            RpcContext.CurrentConnectionId = connectionId;
        }

        public void SetConnectionObject(object objectData)
        {
            RpcContext.CurrentConnectionObject = objectData;
        }

        public async ValueTask<string> ProcessMessageAsync(string jsonMessage, Guid? connectionId = null, object objectData = null)
        {
            // Only supplied values overwrite the context. Omitted ones leave whatever RpcContext
            // already holds for this flow.
            if (connectionId != null)
            {
                SetConnectionId(connectionId.Value);
            }

            if (objectData != null)
            {
                SetConnectionObject(objectData);
            }
            var (requestId, method, @params) = GetRequestInfo(jsonMessage);
            // With three arguments this binds to the private overload, because C# prefers a
            // candidate that needs no default arguments.
            return await ProcessMessageAsync(requestId, method, @params);
        }

        public async ValueTask<string> ProcessMessageAsync((Guid id, string method, object pars) tuple, Guid? connectionId = null, object objectData = null)
        {
            if (connectionId != null)
            {
                SetConnectionId(connectionId.Value);
            }

            if (objectData != null)
            {
                SetConnectionObject(objectData);
            }
            return await ProcessMessageAsync(tuple.id, tuple.method, tuple.pars);
        }

        public async ValueTask<string> ProcessMessageAsync(Guid requestId, string method, object @params, Guid? connectionId = null, object objectData = null)
        {
            if (connectionId != null)
            {
                SetConnectionId(connectionId.Value);
            }

            if (objectData != null)
            {
                SetConnectionObject(objectData);
            }
            return await ProcessMessageAsync(requestId, method, @params);
        }

        private async ValueTask<string> ProcessMessageAsync(Guid requestId, string method, object @params)
        {
            // An unknown name gets code 405 before params are parsed.
            if (_registeredMethods.TryGetValue(method, out var registeredMethod) == false)
            {
                return CreateErrorResponse(requestId, new JsonRpcException(405, "Method not found"));
            }

            // Params is re-read from its ToString text, which for a JsonElement holding an object
            // is the raw JSON. This runs before the try block, so params that are not a JSON
            // object throw JsonException to the caller instead of producing an error response.
            var paramsList = @params == null
                ? new Dictionary<string, JsonElement>()
                : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(@params.ToString()??"{}");
            object result = null;
            try
            {
                object[] parameters = new object[registeredMethod.Parameters.Length];
                // Example: for Add(int a, int b = 2) and params {"a":1,"c":9}, a becomes 1, b
                // takes its default 2, and the extra key c is ignored.
                for (int i = 0; i < registeredMethod.Parameters.Length; i++)
                {
                    var paramInfo = registeredMethod.Parameters[i];
                    var nullable =
                        paramInfo.GetCustomAttribute<RpcNullablePropAttribute>() !=
                        null;
                    if (paramsList.TryGetValue(paramInfo.Name, out var element))
                    {
                        parameters[i] = ConvertJsonElement(element, paramInfo.ParameterType);
                    }
                    else
                    {
                        // A missing parameter takes its default value, or null when marked
                        // RpcNullableProp; otherwise the call fails with code 501. A key that is
                        // present with a JSON null value still goes through ConvertJsonElement.
                        parameters[i] = paramInfo.HasDefaultValue
                            ? paramInfo.DefaultValue
                            : nullable
                                ? null
                                : throw new JsonRpcNullPropException(501, $"Property {paramInfo.Name} cannot be null in method {method}");
                    }
                }

                // Static methods are invoked with a null target. Instance methods use the shared
                // object created in Init.
                var ins = registeredMethod.MethodInfo.IsStatic
                    ? null
                    : _classesInstances[registeredMethod.InstanceClassName];
                // A plain Task is awaited and leaves result null, so the success response has no
                // result member.
                if (registeredMethod.MethodInfo.ReturnType == typeof(Task))
                {
                    await (Task) registeredMethod.MethodInfo.Invoke(ins,
                        parameters);
                }
                else if (registeredMethod.MethodInfo.ReturnType.IsGenericType &&
                         registeredMethod.MethodInfo.ReturnType.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    // For Task<T>, the value is read through the Result property after awaiting,
                    // because T is known only at run time.
                    var task = (Task) registeredMethod.MethodInfo.Invoke(ins, parameters);
                    await task;
                    var resultProperty = task.GetType().GetProperty("Result");
                    result = resultProperty?.GetValue(task);
                }
                else
                {
                    result = registeredMethod.MethodInfo.Invoke(ins, parameters);
                }
            }
            catch (JsonRpcNullPropException ex)
            {
                return CreateErrorResponse(requestId, ex.Code, ex.Message, null);
            }
            catch (JsonRpcException ex)
            {
                // Reached when an awaited task faults with a JsonRpcException, since await
                // rethrows the original exception.
                return CreateErrorResponse(requestId, ex);
            }
            catch (Exception ex)
            {
                // MethodInfo.Invoke wraps exceptions from synchronous methods in
                // TargetInvocationException, so one level of InnerException is checked to keep a
                // JsonRpcException's code and data.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException is JsonRpcException iEx)
                    {
                        return CreateErrorResponse(requestId, iEx);
                    }
                }

                // Example: a TargetInvocationException wrapping InvalidOperationException("x")
                // gives code 5000, message "x", and the full exception text with its stack trace
                // as data.
                return CreateErrorResponse(requestId, 5000, GetExceptionMessage(ex), $"{ex}");
            }

            return CreateSuccessResponse(requestId, result);
        }

        private string GetExceptionMessage(Exception ex)
        {
            if (ex.InnerException != null) return GetExceptionMessage(ex.InnerException);
            return ex.Message;
        }

        private string CreateSuccessResponse(Guid id, object result)
        {
            return JsonSerializer.Serialize(new JsonRpcResponse(result, id));
        }

        private string CreateErrorResponse(Guid id, int errorCode, string errorMessage, object data = null)
        {
            return JsonSerializer.Serialize(new JsonRpcResponse(errorCode, errorMessage, id, data));
        }

        private string CreateErrorResponse(Guid id, JsonRpcException error)
        {
            return JsonSerializer.Serialize(new JsonRpcResponse(error, id));
        }

        /// <summary>
        /// These public helpers serve errors raised outside dispatch and default to code 500. The
        /// Exception overload reports the inner exception's message when there is one.
        /// </summary>
        public string CreateErrorResponse(Guid id, Exception error, int code = 500, object data = null)
        {
            return JsonSerializer.Serialize(new JsonRpcResponse(error, id, code, data));
        }

        public string CreateErrorResponse(Guid id, string errorMessage, int code = 500, object data = null)
        {
            return JsonSerializer.Serialize(new JsonRpcResponse(errorMessage, id, code, data));
        }

        /// <summary>
        /// Converts a JSON value to a parameter type and recurses for list items, dictionary keys
        /// and values, and array elements. A JSON kind that does not fit makes the JsonElement
        /// getters throw, which dispatch turns into a code 5000 response.
        /// </summary>
        private object ConvertJsonElement(JsonElement element, Type targetType)
        {
            // Handle basic types
            if (targetType == typeof(string)) return element.GetString();
            // GetInt32 throws for non-numbers and for numbers that do not fit Int32, such as 3.5.
            if (targetType == typeof(int)) return element.GetInt32();
            if (targetType == typeof(long)) return element.GetInt64();
            if (targetType == typeof(decimal)) return element.GetDecimal();
            if (targetType == typeof(double)) return element.GetDouble();
            if (targetType == typeof(bool)) return element.GetBoolean();
            if (targetType == typeof(DateTime)) return element.GetDateTime();
            if (targetType == typeof(Guid)) return element.GetGuid();

            // Handle enums
            if (targetType.IsEnum)
            {
                // Strings parse case-insensitively by member name, so "red" matches Red. Numbers
                // map through Enum.ToObject even when no member has that value.
                return element.ValueKind == JsonValueKind.String
                    ? Enum.Parse(targetType, element.GetString(), true)
                    : element.ValueKind == JsonValueKind.Number
                        ? Enum.ToObject(targetType, element.GetInt32())
                        : throw new ArgumentException(
                            $"Cannot convert {element.ValueKind} to {targetType.Name}");
            }

            // Handle collections (List<>, Array)
            if (targetType.IsGenericType)
            {
                // List<T> handling
                if (targetType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    // Example: [1,2] for List<int> gives a list holding 1 and 2.
                    var itemType = targetType.GenericTypeArguments[0];
                    var list = (System.Collections.IList) Activator.CreateInstance(targetType);

                    foreach (var item in element.EnumerateArray())
                    {
                        list.Add(ConvertJsonElement(item, itemType));
                    }

                    return list;
                }
                // Dictionary<TKey, TValue> handling
                else if (targetType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    var keyType = targetType.GenericTypeArguments[0];
                    var valueType = targetType.GenericTypeArguments[1];

                    var dictionary = (System.Collections.IDictionary) Activator.CreateInstance(targetType);
                    // Keys arrive as property names, so each is wrapped as a JSON string and
                    // converted like a value. Key types must be readable from a string, such as
                    // string, Guid, DateTime or an enum; an int key hits GetInt32 on a string and
                    // throws.
                    foreach (var item in element.EnumerateObject())
                    {
                        // Convert the property name to the required key type
                        var keyElement = JsonSerializer.SerializeToElement(item.Name); // Wrap as JSON string
                        var convertedKey =
                            ConvertJsonElement(keyElement, keyType); // Recursively convert to the key type

                        // Convert the value to the required value type
                        var convertedValue = ConvertJsonElement(item.Value, valueType);

                        // A property name repeated in the JSON makes Add throw ArgumentException.
                        dictionary.Add(convertedKey, convertedValue);
                    }

                    return dictionary;
                }
            }
            // Handle arrays (e.g., int[], string[])
            else if (targetType.IsArray)
            {
                var elementType = targetType.GetElementType();
                var enumerator = element.EnumerateArray();
                // Items are collected first because the length is known only after enumeration,
                // then copied into an array of the element type. For example, ["a","b"] for
                // string[] gives a string[2].
                List<object> list = new List<object>();

                while (enumerator.MoveNext())
                {
                    list.Add(ConvertJsonElement(enumerator.Current, elementType));
                }

                var array = Array.CreateInstance(elementType, list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    array.SetValue(list[i], i);
                }

                return array;
            }
            // Handle complex objects (classes)
            else if (targetType.IsClass)
            {
                // Only classes reach the serializer. Value types not matched above, such as float,
                // and generic types other than List<> and Dictionary<,>, such as int?, end in
                // NotSupportedException.
                return JsonSerializer.Deserialize(element.GetRawText(), targetType);
            }

            // Default fallback
            throw new NotSupportedException($"Unsupported type '{targetType}'");
        }

        public void Dispose()
        {
            // Disposes each shared instance that implements IDisposable and skips the null entries
            // of static-only classes.
            _classesInstances.Values.Where(x => x != null && x is IDisposable).Select(x => x as IDisposable)?
                .ToList().ForEach(x =>
                {
                    x?.Dispose();
                });
        }
    }
}
