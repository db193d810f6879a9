/*
 * JSON-RPC authorization: Register returns a Guid for a code, and Authorize takes a terminal id
 * with its states, version, marking support and blocked flag.
 */
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using System;

namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    public interface IAuthService : IJsonRpcService
    {
        Guid Register(string code);

        AuthResponse Authorize(Guid sstId, WorkingState[] states, string version,
            MarkingSupportType markingSupportType, bool terminalBlocked);
    }
}
