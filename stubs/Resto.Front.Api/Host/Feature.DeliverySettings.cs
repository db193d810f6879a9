// Stand-in host (see README, stubs): the terminal's delivery settings (fixed durations: 60 minutes for
// a courier delivery, 30 for a pickup).
using System;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.Host
{
    [Serializable]
    internal class DeliverySettings : IDeliverySettings
    {
        public int DefaultDeliveryDurationInMinutes => 60;
        public TimeSpan DefaultSelfServiceDeliveryDuration => TimeSpan.FromMinutes(30);
        public TimeSpan? SelfServiceDeliveryDuration => null;
    }
}
