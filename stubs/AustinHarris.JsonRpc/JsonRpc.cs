// Stand-in for the AustinHarris.JsonRpc package (not served by NuGet): a JSON-RPC 2.0 server side with only
// the members 002's services use (service base, method attribute, exception, context with the caller's value,
// processor). Written from those callers; (de)serialises with Newtonsoft.Json so the DTOs' [JsonProperty]
// names, string enums and extra error fields (additionalInfo) reach the client as the code writes them.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AustinHarris.JsonRpc
{
    /// <summary>Marks a public method as callable; an empty name means the C# method name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JsonRpcMethodAttribute : Attribute
    {
        public JsonRpcMethodAttribute(string jsonMethodName = "") { JsonMethodName = jsonMethodName; }
        public string JsonMethodName { get; }
    }

    /// <summary>An error the client receives as the response's "error": code, message, data and any
    /// [JsonProperty] members a subclass adds.</summary>
    public class JsonRpcException : ApplicationException
    {
        public JsonRpcException(int code, string message, object data) : base(message)
        {
            this.code = code;
            this.message = message;
            this.data = data;
        }

        public int code { get; set; }
        public string message { get; set; }
        public object data { get; set; }
    }

    /// <summary>The value the transport passed with the current request (002: the connection id).</summary>
    public class JsonRpcContext
    {
        private static readonly AsyncLocal<JsonRpcContext> CurrentContext = new AsyncLocal<JsonRpcContext>();

        public JsonRpcContext(object value) { Value = value; }

        public object Value { get; }
        internal JsonRpcException Exception { get; private set; }

        public static JsonRpcContext Current() => CurrentContext.Value;

        /// <summary>Makes the current request answer with this error instead of the method's result.</summary>
        public static void SetException(JsonRpcException exception)
        {
            if (CurrentContext.Value != null) CurrentContext.Value.Exception = exception;
        }

        internal static void Set(JsonRpcContext context) => CurrentContext.Value = context;
    }

    /// <summary>Base of a service: constructing it binds its [JsonRpcMethod] methods, on this instance, to the
    /// default handler (a later binding of the same name replaces an earlier one).</summary>
    public abstract class JsonRpcService
    {
        protected JsonRpcService()
        {
            foreach (var method in GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
            {
                var attribute = method.GetCustomAttribute<JsonRpcMethodAttribute>();
                if (attribute == null) continue;
                var name = string.IsNullOrEmpty(attribute.JsonMethodName) ? method.Name : attribute.JsonMethodName;
                Handler.Methods[name] = (method.IsStatic ? null : this, method);
            }
        }
    }

    /// <summary>The default handler's method table.</summary>
    public static class Handler
    {
        internal static readonly ConcurrentDictionary<string, (object Target, MethodInfo Method)> Methods =
            new ConcurrentDictionary<string, (object, MethodInfo)>();
    }

    public static class JsonRpcProcessor
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();

        public static Task<string> Process(string jsonRpc, object context = null) => Task.Run(() => ProcessSync(jsonRpc, context));

        /// <summary>Answers one request (or a batch); a notification (no id) gets no answer (null).</summary>
        public static string ProcessSync(string jsonRpc, object context = null)
        {
            JToken request;
            try
            {
                request = JToken.Parse(jsonRpc);
            }
            catch (JsonException e)
            {
                return Error(null, new JsonRpcException(-32700, "Parse error", e.Message)).ToString(Formatting.None);
            }

            if (request is JArray batch)
            {
                var answers = new JArray(batch.Select(r => Answer(r as JObject, context)).Where(a => a != null));
                return answers.Count == 0 ? null : answers.ToString(Formatting.None);
            }

            return Answer(request as JObject, context)?.ToString(Formatting.None);
        }

        private static JObject Answer(JObject request, object context)
        {
            if (request == null || request["method"]?.Type != JTokenType.String)
                return Error(request?["id"], new JsonRpcException(-32600, "Invalid Request", null));

            var id = request["id"];
            var isNotification = id == null;
            var name = (string)request["method"];
            if (!Handler.Methods.TryGetValue(name, out var bound))
                return isNotification ? null : Error(id, new JsonRpcException(-32601, "Method not found", name));

            var rpcContext = new JsonRpcContext(context);
            JsonRpcContext.Set(rpcContext);
            try
            {
                object[] args;
                try
                {
                    args = BindParameters(bound.Method, request["params"]);
                }
                catch (Exception e) when (!(e is JsonRpcException))
                {
                    throw new JsonRpcException(-32602, "Invalid params", e.Message);
                }

                object result;
                try
                {
                    result = bound.Method.Invoke(bound.Target, args);
                    if (result is Task task)
                    {
                        task.GetAwaiter().GetResult();
                        var resultProperty = task.GetType().GetProperty("Result");
                        result = task.GetType().IsGenericType && resultProperty.PropertyType.Name != "VoidTaskResult" ? resultProperty.GetValue(task) : null;
                    }
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }

                if (rpcContext.Exception != null) return isNotification ? null : Error(id, rpcContext.Exception);
                if (isNotification) return null;
                return new JObject
                {
                    ["jsonrpc"] = "2.0",
                    ["result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result, Serializer),
                    ["id"] = id
                };
            }
            catch (JsonRpcException e)
            {
                return isNotification ? null : Error(id, e);
            }
            catch (Exception e)
            {
                var inner = e.GetBaseException();
                return isNotification ? null : Error(id, new JsonRpcException(-32603, inner.Message, null));
            }
            finally
            {
                JsonRpcContext.Set(null);
            }
        }

        /// <summary>Named params match the C# names (case-insensitive), positional ones go in order; a missing
        /// one takes its default value.</summary>
        private static object[] BindParameters(MethodInfo method, JToken parameters)
        {
            var infos = method.GetParameters();
            var args = new object[infos.Length];
            for (var i = 0; i < infos.Length; i++)
            {
                JToken value = null;
                if (parameters is JObject named)
                    value = named.Properties().FirstOrDefault(p => string.Equals(p.Name, infos[i].Name, StringComparison.OrdinalIgnoreCase))?.Value;
                else if (parameters is JArray positional && i < positional.Count)
                    value = positional[i];

                if (value == null || value.Type == JTokenType.Undefined)
                {
                    if (infos[i].HasDefaultValue) args[i] = infos[i].DefaultValue;
                    else if (!infos[i].ParameterType.IsValueType || Nullable.GetUnderlyingType(infos[i].ParameterType) != null) args[i] = null;
                    else throw new ArgumentException($"missing parameter {infos[i].Name}");
                }
                else
                {
                    args[i] = value.ToObject(infos[i].ParameterType, Serializer);
                }
            }
            return args;
        }

        private static JObject Error(JToken id, JsonRpcException exception)
        {
            var error = new JObject
            {
                ["code"] = exception.code,
                ["message"] = exception.message,
                ["data"] = exception.data == null ? JValue.CreateNull() : ToToken(exception.data)
            };
            foreach (var property in exception.GetType().GetProperties()
                         .Where(p => p.DeclaringType != typeof(JsonRpcException) && p.GetCustomAttribute<JsonPropertyAttribute>() != null))
            {
                var value = property.GetValue(exception);
                error[property.GetCustomAttribute<JsonPropertyAttribute>().PropertyName ?? property.Name] =
                    value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
            }
            return new JObject { ["jsonrpc"] = "2.0", ["error"] = error, ["id"] = id ?? JValue.CreateNull() };
        }

        private static JToken ToToken(object data)
        {
            if (data is Exception e) return e.Message;
            try { return JToken.FromObject(data, Serializer); }
            catch (Exception) { return data.ToString(); }
        }
    }
}
