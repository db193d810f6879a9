using System;
using ObriRel.MongoliaFiscalService.DTOs;

namespace ObriRel.MongoliaFiscalService.Interfaces
{
    /// <summary>The last loaded VAT-exemption reason codes and the time they were loaded.</summary>
    public interface IVatReasonCodeCache
    {
        bool TryGet(out VatReasonCodeResponse response);
        void Save(VatReasonCodeResponse response);
        void SaveTimeUpdate();
        DateTime? GetLastUpdate();
        void Clear();
    }
}
