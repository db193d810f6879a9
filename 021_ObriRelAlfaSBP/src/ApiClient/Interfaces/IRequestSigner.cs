/*
 * Signs string data; ReloadAndValidate reports its success as a bool.
 */
namespace ObriRel.AlfaSBP.ApiClient.Interfaces
{
    public interface IRequestSigner
    {
        string Sign(string data);
        bool ReloadAndValidate();
    }
}
