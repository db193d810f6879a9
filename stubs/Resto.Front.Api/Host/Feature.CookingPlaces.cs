// Stand-in host (see README, stubs): the cooking place types and tax categories of the host data
// (HostData.json "CookingPlaceTypes", "TaxCategories").
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Taxes;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public class CookingPlaceType : ICookingPlaceType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public partial class TaxCategory : ITaxCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal? VatPercent { get; set; }
    }

    public partial class HostData
    {
        public List<CookingPlaceType> CookingPlaceTypes = new List<CookingPlaceType>();
        public List<TaxCategory> TaxCategories = new List<TaxCategory>();
    }

    internal partial class OperationService
    {
        IReadOnlyList<ICookingPlaceType> IOperationService.GetCookingPlaceTypes() => Data.CookingPlaceTypes;
        IReadOnlyList<ITaxCategory> IOperationService.GetTaxCategories() => Data.TaxCategories;
    }
}
