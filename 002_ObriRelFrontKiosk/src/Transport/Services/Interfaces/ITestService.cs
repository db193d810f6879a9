/*
 * Internal JSON-RPC service that initializes test data and flags whether it did.
 */
namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    internal interface ITestService : IJsonRpcService
    {
        bool TestDataInitiated { get; set; }

        void InitTestData();
    }
}
