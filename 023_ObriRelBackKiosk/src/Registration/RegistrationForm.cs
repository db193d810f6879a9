using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Get.KioskData.Menu;
using Newtonsoft.Json;
using Resto.BackApi.Core;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using TextBox = System.Windows.Forms.TextBox;

namespace ObriRel.Back.Kiosk.Registration
{
    /// <summary>
    /// Registers the company: its id and name are written as "SKRegistration" into this plugin's settings
    /// record, where the general settings tab and the front kiosk plugin read them.
    /// </summary>
    public class RegistrationForm : Form
    {
        private readonly object _owner;
        private readonly TextBox _companyId = new TextBox { Left = 130, Top = 12, Width = 280 };
        private readonly TextBox _companyName = new TextBox { Left = 130, Top = 44, Width = 280 };
        private readonly Button _save = new Button { Left = 130, Top = 80, Width = 120, Text = "OK" };

        /// <param name="owner">the SKRegistrationControl that opens the form, or null; untyped, since a WPF type in
        /// the signature keeps the form from loading where WPF is missing (Mono).</param>
        public RegistrationForm(object owner)
        {
            _owner = owner;
            Text = Properties.Resources.Registration;
            ClientSize = new System.Drawing.Size(425, 118);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new Label { Left = 10, Top = 15, Width = 115, Text = "Company id" });
            Controls.Add(new Label { Left = 10, Top = 47, Width = 115, Text = "Company name" });
            Controls.AddRange(new Control[] { _companyId, _companyName, _save });
            AcceptButton = _save;
            var current = LoadRegistration();
            _companyId.Text = current.CompanyId?.ToString() ?? "";
            _companyName.Text = current.CompanyName ?? "";
            _save.Click += (s, e) => SaveButton_Click();
        }

        private void SaveButton_Click()
        {
            if (!Guid.TryParse(_companyId.Text.Trim(), out var companyId) || companyId == Guid.Empty)
            {
                MessageBox.Show(this, "Company id must be a GUID.", Text);
                return;
            }
            if (string.IsNullOrWhiteSpace(_companyName.Text))
            {
                MessageBox.Show(this, "Company name is empty.", Text);
                return;
            }
            try
            {
                Save(new SKRegistration { CompanyId = companyId, CompanyName = _companyName.Text.Trim() });
                if (_owner != null) RefreshOwner();
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Properties.Resources.ErrorSavingSettings + " " + ex.Message, Text);
            }
        }

        private void RefreshOwner()
        {
            var owner = (SKRegistrationControl)_owner;
            owner.CompanyNameLabel.Content = _companyName.Text.Trim();
            owner.CompanyGuidLabel.Text = _companyId.Text.Trim();
        }

        private static SKRegistration LoadRegistration()
        {
            var record = Record();
            var json = record == null ? null : PluginSettingsService.Deserialize(record.RawValue)
                .OfType<Resto.Common.Plugins.TextBox>().FirstOrDefault(c => c.Key == "SKRegistration")?.Value;
            return json == null ? new SKRegistration() : JsonConvert.DeserializeObject<SKRegistration>(json);
        }

        private static PluginSettings Record()
            => EntityManager.INSTANCE.GetAllNotDeleted<PluginSettings>().FirstOrDefault(s => s.PluginKey == ConfigurationPlugin.AssemblyId);

        /// <summary>Writes the registration into the plugin's record (created when there is none yet).</summary>
        public static void Save(SKRegistration registration)
        {
            var record = Record() ?? new PluginSettings(Guid.NewGuid(), ConfigurationPlugin.AssemblyId, "SSTConfigs", PluginSettingsService.Serialize(new List<Setting>()));
            var settings = PluginSettingsService.Deserialize(record.RawValue);
            settings.RemoveAll(s => s.Key.Contains("SKRegistration"));
            settings.Add(new Resto.Common.Plugins.TextBox
            {
                Key = "SKRegistration",
                LabelText = "SKRegistration",
                IsReadonly = true,
                Value = JsonConvert.SerializeObject(registration),
            });
            record.RawValue = PluginSettingsService.Serialize(settings);
            new AsyncCallHelper<object>().Call(ServiceClientFactory.FrontUpdateService.UpdatePluginSettings(
                new List<ByValue<PluginSettings>> { new ByValue<PluginSettings>(record) }));
        }
    }
}
