/*
 * An exception whose message is built from Helpers.GetStatusCode of the response; the response
 * object itself is not kept.
 */
using ObriRel.BraroTor.Handlers;

namespace ObriRel.BraroTor.DTOs
{
    public class ApiException : System.Exception
    {
        public ApiException(ApiResponse response) : base($"An error occurred: {Helpers.GetStatusCode(response)}")
        {
        }
    }
}
