/*
 * Cached JSON response text, together with the local time at which the entry object was created.
 */
using System;

namespace ObriRel.Front.Kiosk.Transport.Models
{
    public class ResponseCacheModel
    {
        public DateTime AddedAt { get; } = DateTime.Now;

        public string JsonResponse { get; set; }

        public void SetJsonResponse(string jsonResponse)
        {
            JsonResponse = jsonResponse;
        }
    }
}
