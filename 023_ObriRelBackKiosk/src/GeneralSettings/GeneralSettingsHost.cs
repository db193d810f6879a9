using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ObriRel.Back.Kiosk.GeneralSettings
{
    /// <summary>The general settings tab's control: hosts the WPF GeneralSettingsControl.</summary>
    public class GeneralSettingsHost : UserControl
    {
        public GeneralSettingsHost()
        {
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new GeneralSettingsControl() });
        }
    }
}
