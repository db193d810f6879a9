/*
 * Supplies the client certificate for mutual TLS and can reload and validate it.
 */
using System.Security.Cryptography.X509Certificates;

namespace ObriRel.AlfaSBP.ApiClient.Interfaces
{
    public interface IMtlsCertificateProvider
    {
        X509Certificate2 GetCertificate();
        bool ReloadAndValidate();
    }
}
