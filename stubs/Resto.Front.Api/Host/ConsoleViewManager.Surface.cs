// Stand-in host (see README, stubs): the rest of the popups, shown on the host's console and answered
// from queued answers (console command or test).
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Editors;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
namespace Resto.Front.Api.Host
{
    internal partial class ConsoleViewManager
    {
        void IViewManager.ShowErrorPopup(string message) => _state.AddMessage("popup", message, "error");
        bool IViewManager.ShowYesNoPopup(string title, string message) { _state.AddMessage("popup", message, title); return _state.Answer(title, "yes") == "yes"; }
        /// <summary>
        /// The retry and cancel button texts are not shown in this stub. Only the literal queued
        /// answer "retry" gives true, and any other answer, including the default "cancel", gives
        /// false. A real popup shows buttons labelled with those texts.
        /// </summary>
        bool IViewManager.ShowRetryCancelPopup(string title, string message, string retryButtonText, string cancelButtonText) { _state.AddMessage("popup", message, title); return _state.Answer(title, "cancel") == "retry"; }
        int IViewManager.ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex)
        {
            _state.AddMessage("popup", string.Join(" | ", items), title);
            return int.TryParse(_state.Answer(title, selectedIndex.ToString()), out var index) ? index : -1;
        }
        /// <summary>
        /// This stub ignores initialText, isMultiline, maxLength and capitalize, and returns the
        /// queued answer as it stands. The answer can therefore be longer than maxLength or null,
        /// while the real keyboard starts from initialText and limits the length.
        /// </summary>
        string IViewManager.ShowKeyboard(string caption, string initialText, bool isMultiline, int maxLength, bool capitalize) { _state.AddMessage("popup", "keyboard", caption); return _state.Answer(caption, null); }
        IInputDialogResult IViewManager.ShowExtendedKeyboardDialog(string caption, string defaultText, bool hideText, int maxLength, bool lockAlphabet, bool lockNumbers, bool shufflePositions, bool lockClear, string initialText, string keyBoardCharacterTable)
        {
            _state.AddMessage("popup", "keyboard", caption);
            return Parse(_state.Answer(caption, null), answer => new StringInputDialogResult { Result = answer });
        }
        /// <summary>
        /// This stub ignores buttonWidth and description and shows the same plain list as the short
        /// overload.
        /// </summary>
        int IViewManager.ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex, ButtonWidth buttonWidth, string description)
            => ((IViewManager)this).ShowChooserPopup(title, items, selectedIndex);
        IInputDialogResult IViewManager.ShowExtendedInputDialog(string title, string message, ExtendedInputDialogSettings settings)
        {
            _state.AddMessage("popup", message, title);
            return Parse(_state.Answer(title, null), answer =>
                answer.StartsWith("phone:") ? new PhoneInputDialogResult { PhoneNumber = answer.Substring(6) }
                : answer.StartsWith("text:") ? new StringInputDialogResult { Result = answer.Substring(5) }
                : answer.StartsWith("decimal:") ? new DecimalInputDialogResult { Decimal = decimal.Parse(answer.Substring(8), System.Globalization.CultureInfo.InvariantCulture) }
                : (IInputDialogResult)new BarcodeInputDialogResult { Barcode = answer });
        }

        /// <summary>A typed answer: null, a card (card:track), a barcode (barcode:code), or what the dialog makes of the rest.</summary>
        private static IInputDialogResult Parse(string answer, Func<string, IInputDialogResult> other)
        {
            if (answer == null) return null;
            if (answer.StartsWith("card:")) return new CardInputDialogResult { Track2 = answer.Substring(5), FullCardTrack = answer.Substring(5) };
            if (answer.StartsWith("barcode:")) return new BarcodeInputDialogResult { Barcode = answer.Substring(8) };
            return other(answer);
        }
    }
}
