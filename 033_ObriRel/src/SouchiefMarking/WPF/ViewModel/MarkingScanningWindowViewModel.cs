/*
 * Drives the modal scan window of one marked order item. The window binds Mark and the two
 * commands, and the check goes to the server through the websocket client. The outcome is left in
 * IsMarkValid, which the code that showed the window reads after it closes. A refused mark opens a
 * notification through the same window shower and then raises RequestWindowFocus, which the
 * window's code-behind turns into activation and focus of the mark box.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ObriRel.SouchiefMarking.WPF.View;
using ObriRel.SouschefMarking;
using ObriRel.SouschefMarking.SdkAdapters;
using ObriRel.SouschefMarking.WebSocket;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.SouchiefMarking.WPF.ViewModel
{
    /// <summary>
    /// The scan window of one order item: the scanned mark is checked on the server (CheckMark);
    /// a valid mark closes the window with IsMarkValid set, a refused one is shown and the window
    /// takes the focus back for the next scan; cancelling closes it with IsMarkValid false.
    /// </summary>
    public class MarkingScanningWindowViewModel : IMarkingScanningWindowViewModel
    {
        private readonly ILogSousChefMarkingPlugin _logger;
        private readonly IWindowsShower _windowsShower;
        private readonly IMarkingOrderItem _markingOrderItem;
        private readonly IOrder _order;
        private readonly IWebSocketClient _webSocketClient;
        private string _mark;

        public MarkingScanningWindowViewModel(ILogSousChefMarkingPlugin logger, IWindowsShower windowsShower,
            IMarkingOrderItem markingOrderItem, IOrder order, IWebSocketClient webSocketClient)
        {
            _logger = logger;
            _windowsShower = windowsShower;
            _markingOrderItem = markingOrderItem;
            _order = order;
            _webSocketClient = webSocketClient;
            // The parameter is the window. As an Action<object> the async lambda becomes an async
            // void delegate, so Execute returns at the first await while the window stays open for
            // the server's answer.
            CheckMarkCommand = new RelayCommand(async window => await CheckMark(window), null);
            // IsMarkValid is set false before closing, so the caller reading it after the window
            // closes sees no accepted mark.
            CancelCommand = new RelayCommand(window => { IsMarkValid = false; CloseWindow(window); }, null);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action MinimizeWindow;
        public event Action NormalizeWindow;
        public event Action RequestWindowFocus;

        /// <summary>
        /// The ?. leaves the order number empty in the title when _order is null.
        /// </summary>
        public string WindowTitle => $"Заказ №{_order?.Number}: отсканируйте марку позиции {_markingOrderItem.ProductName}";

        public string Mark
        {
            get => _mark;
            set
            {
                _mark = value;
                OnPropertyChanged();
            }
        }

        public bool IsMarkValid { get; set; }

        public ICommand CheckMarkCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Checks the scanned mark; the window (the command parameter) is closed when it is valid.
        /// </summary>
        public async Task CheckMark(object window)
        {
            // Empty or whitespace input, such as a lone Enter from the scanner, is ignored with no
            // server call and no message.
            if (string.IsNullOrWhiteSpace(Mark))
            {
                return;
            }

            var response = await _webSocketClient.CheckMarkAsync(_markingOrderItem.ProductId, Mark, _markingOrderItem.ResultSum);
            // The default text survives only when there is no response; when a response exists,
            // IsSuccess always assigns errorMessage through its out parameter.
            var errorMessage = "нет ответа сервера";
            if (response != null && response.IsSuccess(out errorMessage))
            {
                _logger.Info($"Mark {Mark} of product {_markingOrderItem.ProductName} in order {_order?.Number} is valid");
                IsMarkValid = true;
                // Without a window parameter the mark is still accepted; only the closing is
                // skipped.
                if (window != null)
                {
                    CloseWindow(window);
                }
                return;
            }

            _logger.Warn($"Mark {Mark} of product {_markingOrderItem.ProductName} in order {_order?.Number} is refused: {errorMessage}");
            // Show is modal, so the lines below run only after the operator dismisses the message.
            _windowsShower.Show(new NotificationViewModel($"Марка не прошла проверку: {errorMessage}", "Ошибка"));
            // Set through the property so the binding is notified and the box is emptied for the
            // next scan.
            Mark = string.Empty;
            // Raised last, after the message window has closed, so focus returns to this window's
            // mark box.
            RequestWindowFocus?.Invoke();
        }

        private static void CloseWindow(object sender)
        {
            if (sender is Window window)
            {
                window.Close();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
