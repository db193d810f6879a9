using System.Net;

namespace ObriRel.Front.Kiosk.Interfaces;

/// <summary>
/// Serves media files (GET, HEAD) by the id in the last path segment.
/// </summary>
public interface IMediaHandler
{
    Task HandleAsync(HttpListenerContext context);
}
