/*
 * Handles one REST request asynchronously from an HttpListenerContext.
 */
using System.Net;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface IRestHandler
{
    Task HandleAsync(HttpListenerContext context);
}
