/*
 * Checks a JSON-RPC handler built over RpcMethods. Call wraps a method name and raw params in a
 * request, runs it through ProcessMessageAsync, parses the reply and asserts the echoed id before
 * a test reads the result or error.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Get.Component.JsonRpc.Attributes;
using Get.Component.JsonRpc.Handler;
using Xunit;

public class RpcMethods
{
    [JsonRpcMethod("sum")]
    public Task<int> Add(int a, int b) => Task.FromResult(a + b);

    [JsonRpcMethod("fail")]
    public void Fail() => throw new InvalidOperationException("broken");

    [JsonRpcMethod("files")]
    public int Files(System.Collections.Generic.Dictionary<string, int> sizes) => sizes["C:\\tmp\\a \"b\".txt"];
}

public class JsonRpcHandlerTests
{
    private static JsonElement Call(string method, string @params)
    {
        var handler = new JsonRpcHandler(new[] { typeof(RpcMethods) });
        var id = Guid.NewGuid();
        // The params text is pasted in unescaped, so it must already be valid JSON. The id goes
        // out as a quoted Guid string and must come back equal.
        var reply = handler.ProcessMessageAsync($"{{\"jsonrpc\":\"2.0\",\"method\":\"{method}\",\"params\":{@params},\"id\":\"{id}\"}}")
            .AsTask().Result;
        var root = JsonDocument.Parse(reply).RootElement;
        Assert.Equal(id, root.GetProperty("id").GetGuid());
        return root;
    }

    [Fact]
    public void DispatchesNamedParamsToRegisteredMethod()
    {
        Assert.Equal(5, Call("sum", "{\"a\":2,\"b\":3}").GetProperty("result").GetInt32());
        // The C# literal yields the JSON key "C:\\tmp\\a \"b\".txt", which decodes to C:\tmp\a
        // "b".txt. That is the exact key Files indexes, so both kinds of escape must survive
        // dispatch.
        Assert.Equal(7, Call("files", "{\"sizes\":{\"C:\\\\tmp\\\\a \\\"b\\\".txt\":7}}").GetProperty("result").GetInt32());
    }

    [Fact]
    public void UnknownAndThrowingMethodsReturnErrors()
    {
        Assert.Equal(405, Call("nope", "{}").GetProperty("error").GetProperty("code").GetInt32());
        var error = Call("fail", "{}").GetProperty("error");
        Assert.Equal(5000, error.GetProperty("code").GetInt32());
        Assert.Equal("broken", error.GetProperty("message").GetString());
    }
}
