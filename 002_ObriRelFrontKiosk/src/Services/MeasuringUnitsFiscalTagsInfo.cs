/*
 * Wraps the measuring-unit to fiscal-tag table from the general settings, falling back to a new
 * DTO built with true when the settings or the table are null.
 */
using Get.KioskData.Menu;

namespace ObriRel.Front.Kiosk.Services
{
    class MeasuringUnitsFiscalTagsInfo
    {
        private readonly MeasuringUnitsFiscalTagsDTO _measuringUnitsFiscalTagsDTO;
        
        public MeasuringUnitsFiscalTagsInfo()
        {
            _measuringUnitsFiscalTagsDTO = FenvoDexPlugin.GeneralSettings?.MeasuringUnitsFiscalTags
                                           ?? new MeasuringUnitsFiscalTagsDTO(true);
        }

        public int? GetFiscalTag(string measuringUnit)
        {
            return _measuringUnitsFiscalTagsDTO.GetFiscalTag(measuringUnit);
        }
    }
}
