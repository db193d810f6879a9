/*
 * Checks a kiosk's marking support type and disables terminals lacking compatible support, either
 * one by connection id or all at once.
 */
using Get.KioskData.Enums;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface IMarkingValidationService
{
    public bool ValidateKioskSupportMarkingType(MarkingSupportType markingSupportType);
    public void DisableIncompatibleMarkingTerminals();
    public void DisableTerminalByMarkingSupport(Guid connectionId);
}
