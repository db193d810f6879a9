/*
 * Serves stored media files over HTTP by id, answering GET with the full file or a byte range and
 * HEAD with headers only. HandleAsync picks a handler from the request method and catches every
 * exception they throw, so argument errors from range parsing or content-type lookup become error
 * responses. Both handlers read the id from the last URL path segment and resolve it to a file
 * path through the repository service. GET then streams the file through SendMediaFile, which uses
 * ParseRangeHeader when a Range header is present.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ObriRel.Front.Kiosk.Interfaces;

namespace ObriRel.Front.Kiosk.Services.Server.Rest
{
    public class MediaHandler : IMediaHandler, IRestHandler
    {
        private readonly IMediaContentRepositoryService _mediaContentRepositoryService;

        public MediaHandler(IMediaContentRepositoryService mediaContentRepositoryService)
        {
            _mediaContentRepositoryService = mediaContentRepositoryService;
        }

        public async Task HandleAsync(HttpListenerContext context)
        {
            try
            {
                switch (context.Request.HttpMethod)
                {
                    case "GET":
                        await GetMedia(context);
                        break;
                    case "HEAD":
                        await HeadMedia(context);
                        break;
                    default:
                        // Any method other than GET and HEAD is refused with 405 before the id is
                        // looked at.
                        await context.SetErrorResponseBody(HttpStatusCode.MethodNotAllowed);
                        break;
                }
            }
            catch (Exception e)
            {
                await context.SetErrorResponseBody(e);
            }
        }

        private async Task HeadMedia(HttpListenerContext context)
        {
            // The id is the text after the final slash, so "/media/<guid>" parses, while a
            // trailing slash leaves an empty segment and yields 400.
            if (!Guid.TryParse(context.Request.Url.AbsolutePath.Split('/').Last(), out var mediaId))
            {
                await context.SetErrorResponseBody("Invalid media id", HttpStatusCode.BadRequest);
                return;
            }

            var mediaPath = _mediaContentRepositoryService.GetMediaById(mediaId, true);

            if (string.IsNullOrEmpty(mediaPath) || !File.Exists(mediaPath))
            {
                await context.SetErrorResponseBody("Media not found", HttpStatusCode.NotFound);
                return;
            }

            var fileInfo = new FileInfo(mediaPath);

            // Sends the same headers GET would, file length and Accept-Ranges, then Close ends the
            // response without writing a body.
            context.Response.StatusCode = (int)HttpStatusCode.OK;
            context.Response.ContentType = GetContentType(mediaPath);
            context.Response.ContentLength64 = fileInfo.Length;
            context.Response.Headers["Accept-Ranges"] = "bytes";
            context.Response.Close();
        }

        private async Task GetMedia(HttpListenerContext context)
        {
            if (!Guid.TryParse(context.Request.Url.AbsolutePath.Split('/').Last(), out var mediaId))
            {
                await context.SetErrorResponseBody("Invalid media id", HttpStatusCode.BadRequest);
                return;
            }

            var mediaPath = _mediaContentRepositoryService.GetMediaById(mediaId, true);
            if (string.IsNullOrEmpty(mediaPath))
            {
                await context.SetErrorResponseBody("Media not found", HttpStatusCode.NotFound);
                return;
            }

            await SendMediaFile(context, mediaPath);
        }

        private static async Task SendMediaFile(HttpListenerContext context, string mediaPath)
        {
            var fileInfo = new FileInfo(mediaPath);
            var totalLength = fileInfo.Length;

            // Set on both full and partial responses so clients know they may ask for byte ranges.
            context.Response.Headers["Accept-Ranges"] = "bytes";

            // Проверяем, есть ли заголовок Range
            var rangeHeader = context.Request.Headers["Range"];
            if (string.IsNullOrEmpty(rangeHeader))
            {
                // Полный контент
                var contentType = GetContentType(mediaPath);
                context.Response.ContentType = contentType;
                context.Response.StatusCode = (int)HttpStatusCode.OK;

                using var fs = File.OpenRead(mediaPath);
                context.Response.ContentLength64 = fs.Length;
                await fs.CopyToAsync(context.Response.OutputStream);
                return;
            }
            else
            {
                // Частичный контент
                var (start, end) = ParseRangeHeader(rangeHeader, totalLength);

                // Range ends are inclusive, so for "bytes=5000-9999" on a 10000-byte file this is
                // 5000 bytes and Content-Range reads "bytes 5000-9999/10000".
                var chunkLength = end - start + 1;
                context.Response.StatusCode = (int)HttpStatusCode.PartialContent; // 206
                context.Response.ContentType = GetContentType(mediaPath);
                context.Response.ContentLength64 = chunkLength;
                context.Response.Headers["Content-Range"] = $"bytes {start}-{end}/{totalLength}";

                using var fs = File.OpenRead(mediaPath);
                fs.Seek(start, SeekOrigin.Begin);

                const int bufferSize = 1024 * 80;
                var buffer = new byte[bufferSize];
                var remaining = chunkLength;

                // Copies in 80 KB chunks, each read capped at what is left of the range; a read of
                // zero stops the loop early if the file ends before the range does.
                while (remaining > 0)
                {
                    var toRead = (int)Math.Min(buffer.Length, remaining);
                    var read = await fs.ReadAsync(buffer, 0, toRead);
                    if (read <= 0) break;
                    await context.Response.OutputStream.WriteAsync(buffer, 0, read);
                    remaining -= read;
                }
            }

            // Reached only from the partial-content branch, because the full-content branch
            // returns after its copy.
            await context.Response.OutputStream.FlushAsync();
        }

        private static (long start, long end) ParseRangeHeader(string rangeHeader, long totalLength)
        {
            // "Range: bytes=5000-9999"
            if (!rangeHeader.StartsWith("bytes="))
            {
                // Exceptions thrown here propagate up to the catch in HandleAsync.
                throw new ArgumentException("Invalid Range header format.");
            }

            var parts = rangeHeader.Substring("bytes=".Length).Trim().Split('-');

            // A multi-range value such as "bytes=0-1,5-6" splits into three parts and is rejected
            // here.
            if (parts.Length != 2)
            {
                throw new ArgumentException("Invalid Range header format.");
            }

            // Если начало не указано или end указано но start нет, разбираемся
            // Пример, "bytes=-1000" => значит, последние 1000 байт
            // Пример, "bytes=5000-" => значит, с 5000 до конца
            long start = 0;
            long end = totalLength - 1;

            // Если строка вида "0-1500"
            if (!string.IsNullOrEmpty(parts[0])) start = long.Parse(parts[0]);
            // Suffix form: for a 10000-byte file, "bytes=-1000" gives start 9000, with end left at
            // its default of 9999.
            if (string.IsNullOrEmpty(parts[0]) && !string.IsNullOrEmpty(parts[1]))
            {
                // Если parts[0] пустое и parts[1] непустое, значит что-то типа "-1000"
                // Значит надо взять последние N байт
                var n = long.Parse(parts[1]);
                start = totalLength - n;
            }
            else if (!string.IsNullOrEmpty(parts[1])) end = long.Parse(parts[1]);

            // A suffix longer than the file starts at 0, an end past the file is cut to the last
            // byte, and an end before the start, as in "bytes=8000-100", is widened to the last
            // byte.
            if (start < 0) start = 0;
            if (end >= totalLength) end = totalLength - 1;
            if (end < start) end = totalLength - 1;

            return (start, end);
        }

        private static string GetContentType(string filePath)
        {
            // Matching ignores case, so ".JPG" maps the same way as ".jpg".
            var ext = Path.GetExtension(filePath).ToLowerInvariant();
            switch (ext)
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".webp":
                    return "image/webp";
                case ".mp4":
                    return "video/mp4";
            }

            // Any other extension throws, which GET and HEAD both turn into an error response
            // through the catch in HandleAsync.
            throw new ArgumentException($"Unsupported file extension for media {ext}");
        }
    }
}
