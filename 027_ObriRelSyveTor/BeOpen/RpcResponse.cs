// Stand-in for the answer of the maker's older external-operations protocol (BeOpen.Binaries
// .ExternalOperations.RPC, not served): {Success, Params}, the members 027 uses.
using System.Collections.Generic;

namespace BeOpen.Binaries.ExternalOperations.RPC
{
    public class RpcResponse
    {
        public bool Success { get; set; }
        public Dictionary<string, object> Params { get; set; }
    }
}
