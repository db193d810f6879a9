/*
 * Declares nothing of its own and relies on the status, code and message of Response.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.DTOs.Responses
{
    internal class PurchaseDeleteResponse : Response
    {

    }

}
