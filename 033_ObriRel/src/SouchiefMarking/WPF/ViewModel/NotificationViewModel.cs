/*
 * View model of the one-button message window. Title and message are fixed at construction, and
 * OkCommand, bound with the window as its parameter, closes it. The three events exist for binding
 * and for the shower's minimize and normalize wiring; nothing here raises them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace ObriRel.SouchiefMarking.WPF.ViewModel
{
    /// <summary>
    /// Shows a message and a title; OkCommand closes the window passed as its parameter.
    /// </summary>
    public class NotificationViewModel : INotificationViewModel
    {
        public NotificationViewModel(string message, string title)
        {
            Message = message;
            WindowTitle = title;
            // A null predicate keeps OK always enabled.
            OkCommand = new RelayCommand(CloseWindow, null);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action MinimizeWindow;
        public event Action NormalizeWindow;

        public string Message { get; }
        public string WindowTitle { get; }
        public ICommand OkCommand { get; }

        private static void CloseWindow(object sender)
        {
            // A parameter that is not a Window is ignored, so the command then does nothing.
            if (sender is Window window)
            {
                window.Close();
            }
        }
    }
}
