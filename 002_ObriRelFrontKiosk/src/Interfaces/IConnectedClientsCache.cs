/*
 * Client cache keyed by IP: record a connection with its WebSocket flag, check authorization,
 * remove.
 */
namespace ObriRel.Front.Kiosk.Interfaces;

public interface IConnectedClientsCache
{
    void AddOrUpdate(string clientIp, bool isWSConnection);
    
    bool TryCheckAuth(string clientIp);
    
    bool TryRemove(string clientIp);
}
