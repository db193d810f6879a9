// Stand-in for the maker's configuration library (see PluginConfigManager.cs): its editor window,
// in Windows Forms: one row per parameter (a list for parameters with options, a hidden text for
// secret ones); OK hands the typed values to ConfigManager.Apply and closes the window, or, when it
// refuses a value, shows why and leaves the window open.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Get.Component.PluginConfigManager
{
    internal class EditorView : Form
    {
        public EditorView(ConfigManager manager, List<IBaseParameter> parameters, int width, int height)
        {
            Text = manager.PluginName;
            Width = width;
            Height = height;
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            var inputs = new Dictionary<string, Control>();
            foreach (var p in parameters)
            {
                Control input = new TextBox { UseSystemPasswordChar = p.IsSecret };
                if (p.SelectionOptions != null)
                {
                    var list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    list.Items.AddRange(p.SelectionOptions.Select(o => (object)o.Name).ToArray());
                    input = list;
                }
                input.Width = width / 2;
                input.Text = ConfigManager.Text(p, p.BoxedValue);
                table.Controls.Add(new Label { Text = p.Name, AutoSize = true });
                table.Controls.Add(input);
                inputs[p.Name] = input;
            }
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (s, e) =>
            {
                try { manager.Apply(inputs.ToDictionary(i => i.Key, i => i.Value.Text)); DialogResult = DialogResult.OK; }
                catch (System.FormatException x) { MessageBox.Show(this, x.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }
            };
            Controls.Add(table);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
