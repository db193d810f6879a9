namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    /// <summary>
    /// Marks a JSON-RPC service; the container builds all of them at start, which binds their methods.
    /// </summary>
    public interface IJsonRpcService
    {
    }
}
