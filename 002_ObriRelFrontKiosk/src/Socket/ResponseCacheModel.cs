/*
 * JSON response text stamped with its local creation time, which ResponseMessageCache uses to
 * expire entries.
 */
using System;

namespace ObriRel.Front.Kiosk.Socket
{
    public class ResponseCacheModel
    {
        public DateTime AddedAt { get; } = DateTime.Now;
        public string JsonResponse { get; private set; }
        
        public void SetJsonResponse(string jsonResponse)
        {
            JsonResponse = jsonResponse;
        }
    }
}
