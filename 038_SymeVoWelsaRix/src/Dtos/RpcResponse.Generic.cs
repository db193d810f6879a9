namespace SymeVo.WelsaRix.Dtos
{
    /// <summary>The answer to a command of the service: a success status and the result.</summary>
    public class RpcResponse<T> : RpcResponse
    {
        public T Result { get; set; }

        public RpcResponse(T result) : base(200)
        {
            Result = result;
        }
    }
}
