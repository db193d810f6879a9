// Stand-in host (see README, stubs): the buttons plugins add (plugins menu, order edit screen, payment
// screen). The host lists them; pressing one calls the plugin's callback back in the plugin's domain
// with what the callback takes (the order on screen, the plugin's operation service, a view manager).
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public enum ButtonPlace { PluginsMenu, OrderEditScreen, PaymentScreen }

    [Serializable]
    public class ButtonInfo
    {
        public Guid Id;
        public string Plugin;
        public ButtonPlace Place;
        public string Caption;
        public bool IsEnabled = true;
    }

    /// <summary>A button's callback, living in the domain of the plugin that added it.</summary>
    public interface IButtonHandler
    {
        void Press(Guid buttonId, Guid? orderId, string caption);
    }

    public partial class HostState
    {
        private readonly List<(ButtonInfo info, IButtonHandler handler)> _buttons = new List<(ButtonInfo, IButtonHandler)>();

        public void AddButton(ButtonInfo info, IButtonHandler handler) { lock (_sync) _buttons.Add((info, handler)); }
        public void RemoveButton(Guid id) { lock (_sync) _buttons.RemoveAll(b => b.info.Id == id); }

        public void UpdateButton(Guid id, string caption, bool? isEnabled)
        {
            lock (_sync)
                foreach (var (info, _) in _buttons.Where(b => b.info.Id == id))
                {
                    if (caption != null) info.Caption = caption;
                    if (isEnabled.HasValue) info.IsEnabled = isEnabled.Value;
                }
        }

        public List<ButtonInfo> GetButtons() { lock (_sync) return Copy(_buttons.Select(b => b.info).ToList()); }

        /// <summary>Presses a button: an order edit screen button needs an order on screen, a payment screen button the payment screen.</summary>
        public void PressButton(Guid id)
        {
            (ButtonInfo info, IButtonHandler handler) button;
            lock (_sync) button = _buttons.FirstOrDefault(b => b.info.Id == id);
            if (button.info == null) throw new InvalidOperationException("no such button");
            if (!button.info.IsEnabled) throw new InvalidOperationException($"button {button.info.Caption} is disabled");
            Guid? orderId = null;
            if (button.info.Place == ButtonPlace.OrderEditScreen)
                orderId = CurrentOrderId ?? throw new InvalidOperationException("the button is on the order edit screen: open an order first");
            if (button.info.Place == ButtonPlace.PaymentScreen)
                orderId = PaymentScreenOrderId ?? throw new InvalidOperationException("the button is on the payment screen: go to it first");
            button.handler.Press(id, orderId, button.info.Caption);
        }
    }

    internal class ButtonHandler : MarshalByRefObject, IButtonHandler
    {
        private readonly PluginDomain _domain;
        private readonly Delegate _callback;
        public ButtonHandler(PluginDomain domain, Delegate callback) { _domain = domain; _callback = callback; }
        public override object InitializeLifetimeService() => null;

        public void Press(Guid buttonId, Guid? orderId, string caption)
        {
            var vm = _domain.ViewManager;
            var order = orderId.HasValue ? PluginContext.Operations.GetOrderById(orderId.Value) : null;
            switch (_callback)
            {
                case Action<(IViewManager vm, IReceiptPrinter printer)> menu: menu((vm, new ReceiptPrinter())); break;
                case Action<(IOrder order, IOperationService os, IViewManager vm)> edit: edit((order, PluginContext.Operations, vm)); break;
                case Action<(IOrder order, IOperationService os, IViewManager vm, (Guid buttonId, string caption, bool isChecked, string iconGeometry) state)> pay:
                    // In this stub the callback always gets isChecked false and no icon geometry
                    // in its button state, whatever the button was registered with.
                    pay((order, PluginContext.Operations, vm, (buttonId, caption, false, null))); break;
            }
        }
    }

    internal partial class OperationService
    {
        private (Guid, IDisposable) AddButton(ButtonPlace place, string caption, Delegate callback)
        {
            var info = new ButtonInfo { Id = Guid.NewGuid(), Plugin = _domain.PluginName, Place = place, Caption = caption };
            State.AddButton(info, new ButtonHandler(_domain, callback));
            return (info.Id, new Disposable(() => State.RemoveButton(info.Id)));
        }

        IDisposable IOperationService.AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
            => AddButton(ButtonPlace.PluginsMenu, caption, callback).Item2;
        /// <summary>
        /// This stub ignores the icon geometry and lists the button by its caption alone, while the
        /// real front draws that icon on the button.
        /// </summary>
        IDisposable IOperationService.AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback, string iconGeometry)
            => AddButton(ButtonPlace.OrderEditScreen, caption, callback).Item2;
        (Guid buttonId, IDisposable subscription) IOperationService.AddButtonToPaymentScreen(string header, bool showOkPopup, bool showCancelPopup,
            Action<(IOrder order, IOperationService os, IViewManager vm, (Guid buttonId, string caption, bool isChecked, string iconGeometry) state)> onButtonPressDelegate, string iconPathData)
            => AddButton(ButtonPlace.PaymentScreen, header, onButtonPressDelegate);
        (Guid buttonId, IDisposable subscription) IOperationService.AddButtonToPaymentScreen(string caption, bool? showInOperationLastButton, bool? sortWithOtherButtons,
            Action<(IOrder order, IOperationService os, IViewManager vm, (Guid buttonId, string caption, bool isChecked, string iconGeometry) state)> callback, string imagePathData)
            => AddButton(ButtonPlace.PaymentScreen, caption, callback);
        /// <summary>
        /// The caption and enabled flag change whichever host button has this id, and this stub
        /// ignores the icon geometry that the real front would draw.
        /// </summary>
        void IOperationService.UpdatePaymentScreenButtonState(Guid buttonId, string caption, string iconGeometry, bool? isEnabled) => State.UpdateButton(buttonId, caption, isEnabled);
    }
}
