/*
 * Code-behind of the one-button message window; besides loading its XAML, it only lets a view
 * model minimize or restore it through the IBaseWindow calls.
 */
using System.Windows;

namespace ObriRel.SouchiefMarking.WPF.View
{
    /// <summary>
    /// A message window with one button.
    /// </summary>
    public partial class NotificationWindow : Window, IBaseWindow
    {
        public NotificationWindow()
        {
            InitializeComponent();
        }

        public void OnMinimizeWindow() => WindowState = WindowState.Minimized;
        public void OnNormalizeWindow() => WindowState = WindowState.Normal;
    }
}
