/*
 * Returns system information and asynchronously processes an operation action taken from an HTTP
 * request.
 */
using System.Net;
using ObriRel.Front.Kiosk.Services.Server.Dtos;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface ISystemService
{
    SystemInfo GetSystemInfo();

    Task ProcessOperationAction(HttpListenerContext context);
}
