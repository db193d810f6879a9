using System.Windows;

namespace ObriRel.SouchiefMarking.WPF.View
{
    /// <summary>
    /// The yes/no window; its buttons set the view model's DialogResult and close it.
    /// </summary>
    public partial class DialogResultWindow : Window, IBaseWindow
    {
        public DialogResultWindow()
        {
            InitializeComponent();
        }

        public void OnMinimizeWindow() => WindowState = WindowState.Minimized;
        public void OnNormalizeWindow() => WindowState = WindowState.Normal;
    }
}
