/*
 * Shows a refund code in a topmost, borderless, fixed-size window with a localized caption; the OK
 * button closes it.
 */
namespace ObriRel.Front.Kiosk.WPF
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using ObriRel.Front.Kiosk.Properties;

    /// <summary>
    /// Логика взаимодействия для ReturnCodeWPF.xaml
    /// </summary>
    public partial class ReturnCodeWPF : Window
    {
        public ReturnCodeWPF(string code)
        {
            InitializeComponent();
            this.Owner = null;
            this.Topmost = true;

            // The caption comes from Resources.RefundCode, so it follows the culture set on
            // Resources.
            Label_Text.Content = code;
            Label_Lable.Content = ObriRel.Front.Kiosk.Properties.Resources.RefundCode;
            this.ResizeMode = ResizeMode.NoResize;
            this.WindowStyle = WindowStyle.None;
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
