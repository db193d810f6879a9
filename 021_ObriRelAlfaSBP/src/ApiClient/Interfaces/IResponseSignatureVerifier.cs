/*
 * Checks a Base64 signature against response data; Reload refreshes the verifier.
 */
namespace ObriRel.AlfaSBP.ApiClient.Interfaces
{
    public interface IResponseSignatureVerifier
    {
        bool Verify(string data, string base64Signature);
        void Reload();
    }
}
