/*
 * Server contract with an Init step, plus cleanup through IDisposable.
 */
namespace ObriRel.Front.Kiosk.Interfaces;

public interface IHttpServer : IDisposable
{
    void Init();
}
