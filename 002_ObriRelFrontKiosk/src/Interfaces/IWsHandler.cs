/*
 * Handles one WebSocket connection from an HttpListenerContext, with cancellation through the
 * token.
 */
using System.Net;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface IWsHandler
{
    Task HandleAsync(HttpListenerContext context, CancellationToken token);
}
