/*
 * Checks whether the marking kinds a kiosk supports cover the marked products in the cached menu.
 * Kiosk clients that fail the check are sent a "BlockTerminal" message through the web socket
 * manager. DisableIncompatibleMarkingTerminals walks every connected client of type Kiosk, runs
 * ValidateKioskSupportMarkingType on its KioskMarkingSupportType and blocks each one that fails.
 */
using System;
using System.Linq;
using ObriRel.Front.Kiosk.Interfaces;
using Resto.Front.Api;
using Get.KioskData.Enums;
using ObriRel.Front.Kiosk.Services.Server;

namespace ObriRel.Front.Kiosk.Services
{
    public class MarkingValidationService : IMarkingValidationService
    {
        private readonly ILog _logger;

        public MarkingValidationService(ILog logger)
        {
            _logger = logger;
        }
        
        /// <returns> true - если валидация пройдена, false - если есть списки, требующие маркировку</returns>
        public bool ValidateKioskSupportMarkingType(MarkingSupportType markingSupportType)
        {
            // All always passes and None fails on any marked product. Tobacco fails only when a
            // LightIndust product exists, and LightIndust fails only when a Tobacco product
            // exists. Products of other marking types do not fail those two cases.
            switch (markingSupportType)
            {
                case MarkingSupportType.All:
                    return true;
                case MarkingSupportType.None:
                    return !MenuLoader.CachedMenu.Products.Any(p => p.MarkingDishType != MarkingDishType.None);
                case MarkingSupportType.Tobacco:
                    return !MenuLoader.CachedMenu.Products.Any(p => p.MarkingDishType == MarkingDishType.LightIndust);
                case MarkingSupportType.LightIndust:
                    return !MenuLoader.CachedMenu.Products.Any(p => p.MarkingDishType == MarkingDishType.Tobacco);
                default:
                    throw new ArgumentOutOfRangeException(nameof(markingSupportType), markingSupportType, null);
            }
        }

        public void DisableTerminalByMarkingSupport(Guid connectionId)
        {
            PluginContext.Log.Warn($"For connection: {connectionId} marked products validation failed. Marking support type doesn't compatible with " +
                                   $"menu items. Blocking terminal..");
            // The message carries no payload; the client is identified only by the connection id.
            FenvoDexPlugin.WebSocketConnectionManager.NotifyClient(connectionId, "BlockTerminal", null);
        }

        public void DisableIncompatibleMarkingTerminals()
        {
            foreach(var conneciton in WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly().Where(c => c.Value.ClientType.Equals(Transport.Models.WebSocketClientType.Kiosk)))
            {
                MarkingSupportType markingSupportType = conneciton.Value.KioskMarkingSupportType;
            
                bool validationPassed = ValidateKioskSupportMarkingType(markingSupportType);
                if (!validationPassed)
                {
                    DisableTerminalByMarkingSupport(conneciton.Key);
                }
            }
        }
    }
}
