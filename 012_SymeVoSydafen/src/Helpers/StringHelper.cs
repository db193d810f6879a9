/*
 * Builds the reason text for a stalled Sydafen process from two busy flags: both set blames either
 * current-order processing or fetching orders, only the timer flag blames slow fetching, only the
 * order flag blames slow order handling, and neither gives a plain timeout.
 */
using SymeVo.Sydafen.Handlers;
using SymeVo.Sydafen.Properties;
using SymeVo.Sydafen.Timers;

namespace SymeVo.Sydafen.Helpers
{
    internal class StringHelper
    {
        internal static string GetReasonTextForOrderHandler()
        {
            if (SydafenTimer.UpdateSydafenOrdersProcessing && SydafenOrderHandler.OrderProcessing)
            {
                return "Возможные причины: проблема при обработке одного из текущих заказов, либо проблема, при получении актульных заказов от Sydafen.";
            }

            if (SydafenTimer.UpdateSydafenOrdersProcessing)
            {
                return "Причина: Долгое получение заказов из Sydafen или их обработка после получения";
            }

            return SydafenOrderHandler.OrderProcessing ? "Причина: Долгая обработка одного из существующих заказов" : "Причина: Истек срок ожидания процесса.";
        }
    }
}
