// Stand-in host (see README, stubs): licensing. There is no licence server here, so every slot is refused.
using System;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Licensing;

namespace Resto.Front.Api.Host
{
    internal class RefusingLicensing : ILicensingService
    {
        public IDisposable AcquireSlot(int moduleId, Guid slotId)
            => throw new InsufficientLicenseException($"No licence slot of module {moduleId} for {slotId}.");
    }
}
