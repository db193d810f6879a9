/*
 * Builds the JSON text of one JSON-RPC 2.0 request, with a fresh Guid as its id, and keeps it in
 * JsonRequest for the caller to send. The internal model fixes the member names. When params is a
 * string, that string is inserted as raw JSON rather than as a quoted string.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Get.Component.WebSocketComponent
{
    public class RpcRequestConstructor<T>
    {
        public string JsonRequest { get; }

        public Guid Id { get; set; }

        public RpcRequestConstructor(string method, T @params)
        {
            if (string.IsNullOrEmpty(method))
            {
                throw new ArgumentException(@"Method cannot be null or empty.", nameof(method));
            }

            // Only a null value or a blank string is refused; an empty list or an empty object
            // passes.
            if (@params is null || @params is string str && string.IsNullOrWhiteSpace(str))
            {
                throw new ArgumentException(@"Params cannot be null or empty.", nameof(@params));
            }

            // JsonRequest is built once, here, so changing Id afterwards does not change the id
            // inside it.
            Id = Guid.NewGuid();
            var rpcModel = new JsonRpcRequestModel<T>
            {
                Jsonrpc = "2.0",
                Method = method,
                Params = @params,
                Id = Id.ToString()
            };

            // Сериализуем модель в JSON строку
            JsonRequest = JsonSerializer.Serialize(rpcModel);

            // Если T это string, то нужно в свойство params записать сырой json из строки
            if (@params is string rawJsonParams)
            {
                // Модифицируем сформированную строку, подставляем сырой json в "params"
                var nodeRoot = JsonNode.Parse(JsonRequest);
                // Найдём params и заменим на сырой json
                if (nodeRoot is JsonObject rootObj)
                {
                    // The string {"a":1} would otherwise go out as a quoted, escaped string; after
                    // this step params holds the object {"a":1}. Text that is not valid JSON makes
                    // JsonNode.Parse throw out of the constructor.
                    rootObj["params"] = JsonNode.Parse(rawJsonParams);
                }

                // Сериализуем обратно
                JsonRequest = nodeRoot.ToJsonString();
            }
        }
    }

    internal class JsonRpcRequestModel<T>
    {
        [JsonPropertyName(@"jsonrpc")]
        public string Jsonrpc { get; set; }

        [JsonPropertyName(@"method")]
        public string Method { get; set; }

        [JsonPropertyName(@"params")]
        public T Params { get; set; }

        [JsonPropertyName(@"id")]
        public string Id { get; set; }
    }
}
