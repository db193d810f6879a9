using System;
using System.Linq;
using System.Net;
using ObriRel.Front.Kiosk.Interfaces;

namespace ObriRel.Front.Kiosk.Services.Server
{
    /// <summary>
    /// The HTTP side: a caller must be a connected kiosk's address (or have called within the hour);
    /// a path ending in a media id goes to the media handler, anything else is not found.
    /// </summary>
    public class RestHandler : IRestHandler
    {
        private readonly IMediaHandler _mediaHandler;
        private readonly IConnectedClientsCache _connectedClientsCache;

        public RestHandler(IMediaHandler mediaHandler, IConnectedClientsCache connectedClientsCache)
        {
            _mediaHandler = mediaHandler;
            _connectedClientsCache = connectedClientsCache;
        }

        public async Task HandleAsync(HttpListenerContext context)
        {
            var clientIp = context.Request.RemoteEndPoint?.Address.ToString() ?? string.Empty;
            if (!_connectedClientsCache.TryCheckAuth(clientIp))
            {
                await context.SetErrorResponseBody("Unauthorized", HttpStatusCode.Unauthorized);
                return;
            }

            if (Guid.TryParse(context.Request.Url.AbsolutePath.Split('/').Last(), out _))
            {
                await _mediaHandler.HandleAsync(context);
                return;
            }

            await context.SetErrorResponseBody("Not found", HttpStatusCode.NotFound);
        }
    }
}
