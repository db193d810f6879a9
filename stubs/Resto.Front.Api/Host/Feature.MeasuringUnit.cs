// Stand-in host (see README, stubs): a product's measuring unit (HostData's "Unit", pieces by default).
using System;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public class MeasuringUnit : IMeasuringUnit
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public partial class Product
    {
        public string Unit { get; set; } = "pcs";
        private IMeasuringUnit MeasuringUnitInfo => new MeasuringUnit { Name = Unit };
    }
}
