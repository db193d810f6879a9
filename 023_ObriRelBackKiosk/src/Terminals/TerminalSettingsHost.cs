using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ObriRel.Back.Kiosk.Terminals
{
    /// <summary>The terminals tab's control: hosts the WPF TerminalSettingsControl.</summary>
    public class TerminalSettingsHost : UserControl
    {
        public TerminalSettingsHost()
        {
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new TerminalSettingsControl() });
        }
    }
}
