using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ObriRel.Back.Kiosk.Registration
{
    /// <summary>The registration tab's control: hosts the WPF SKRegistrationControl.</summary>
    public class SKRegistrationEditor : UserControl
    {
        public SKRegistrationEditor()
        {
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = new SKRegistrationControl() });
        }
    }
}
