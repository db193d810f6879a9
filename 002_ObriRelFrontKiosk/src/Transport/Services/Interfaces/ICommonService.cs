/*
 * JSON-RPC service that accepts a text message with an integer level.
 */
namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    public interface ICommonService : IJsonRpcService
    {
        void AddMessage(string message, int level);
    }
}
