// Stand-in host (see README, stubs): the cities and streets of delivery addresses, read from HostData's
// "Cities" (each with its "StreetList"); the street search; a delivery order's address (its street must
// be one of them, as the program refuses an unknown street); the terminal's delivery settings under
// their second name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    public partial class HostData
    {
        public List<City> Cities = new List<City>();
        public IEnumerable<Street> Streets => Cities.SelectMany(c => c.StreetList);
    }

    [Serializable]
    public class City : ICity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Street> StreetList { get; set; } = new List<Street>();

        [OnDeserialized]
        internal void LinkStreets(StreamingContext context) { foreach (var s in StreetList) s.CityInfo = this; }
    }

    [Serializable]
    public class Street : IStreet
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        [Newtonsoft.Json.JsonIgnore] public City CityInfo { get; set; }
        public ICity City => CityInfo;
    }

    [Serializable]
    public class DeliveryAddress : IDeliveryAddress
    {
        public Street StreetInfo;
        public AddressDto Dto;
        public IStreet Street => StreetInfo;
        public string House => Dto.House;
        public string Building => Dto.Building;
        public string Flat => Dto.Flat;
        public string AdditionalInfo => Dto.AdditionalInfo;
        public string Comment => Dto.AdditionalInfo;
        public string Line1 => $"{StreetInfo.City?.Name}, {StreetInfo.Name}, {House}";
    }

    public partial class DeliveryData { public DeliveryAddress AddressInfo; }

    internal partial class OperationService
    {
        /// <summary>Streets (of the given city, else of every city) whose name is the value (ExactMatch) or holds it (the other search types), case ignored.</summary>
        IReadOnlyList<IStreet> IOperationService.SearchStreets(string searchValue, SearchType searchType, StreetFields searchBy, ICity city)
            => State.Data.Streets.Where(s => (city == null || s.CityInfo?.Id == city.Id) && (searchType == SearchType.ExactMatch
                    ? string.Equals(s.Name, searchValue, StringComparison.OrdinalIgnoreCase)
                    : s.Name.IndexOf(searchValue ?? "", StringComparison.OrdinalIgnoreCase) >= 0))
                .ToList();

        IDeliverySettings IOperationService.SymeVoDeliverySettings() => new DeliverySettings();
    }

    public partial class HostState
    {
        /// <summary>A delivery made with an address takes its street from the host's streets.</summary>
        private readonly bool _streetEditsRegistered = Edits.After("MakeDelivery", "delivery street", (s, o, c) =>
        {
            if (c.Address == null) return;
            var street = s.Data.Streets.FirstOrDefault(t => t.Id == c.Address.StreetId)
                ?? throw new EntityNotFoundException($"Street {c.Address.StreetId} not found.");
            o.Delivery.AddressInfo = new DeliveryAddress { StreetInfo = street, Dto = c.Address };
        });
    }
}
