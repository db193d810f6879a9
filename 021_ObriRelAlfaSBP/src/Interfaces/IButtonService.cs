/*
 * Plugin UI actions: adding buttons for manually testing SBP external operations, and showing the
 * plugin settings. Both methods take the view manager and the receipt printer as one named tuple.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Get.Component.KioskExternalOperations.Models.Sbp;


namespace ObriRel.AlfaSBP.Interfaces
{
    public interface IButtonService
    {
        void AddButtonsForManualTest(
            (IViewManager ViewManager, IReceiptPrinter Printer) tuple,
            ISbpExternalOperationsProcessor externalOperations);

        void ShowPluginSettings(
            (IViewManager ViewManager, IReceiptPrinter Printer) tuple);
    }
}
