/*
 * Shows the stored company name and identifier of a registration record and lets the user open a
 * registration dialog or blank the shown values. The constructor reads the record once through
 * LoadSettings. LoadSettings goes from the plugin settings entity to a JSON text entry and
 * deserializes it, and on any failure it shows the error and falls back to a new empty record.
 */
using Get.KioskData.Menu;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObriRel.Back.Kiosk.Registration
{
    /// <summary>
    /// Логика взаимодействия для SKRegistrationControl.xaml
    /// </summary>
    public partial class SKRegistrationControl : UserControl
    {
        public SKRegistrationControl()
        {
            InitializeComponent();

            var settings = LoadSettings();

            CompanyNameLabel.Content = settings.CompanyName ?? "";
            CompanyGuidLabel.Text = settings.CompanyId.ToString() ?? Guid.Empty.ToString();
        }

        private void RegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal and gets this control, so the call returns only after the dialog
            // closes.
            var registrationForm = new RegistrationForm(this);
            registrationForm.ShowDialog();
        }

        private SKRegistration LoadSettings()
        {
            try
            {
                var result = new SKRegistration();

                var allSettings = EntityManager.INSTANCE.GetAll<PluginSettings>();

                var oldData = allSettings
                    .Where(s => s.PluginKey == ConfigurationPlugin.AssemblyId && !s.Deleted)
                    .FirstOrDefault();

                var deserializedSettings = PluginSettingsService.Deserialize(oldData?.RawValue);

                // If no key contains the text or the entry is not a TextBox, json is null and the
                // next line throws, which lands in the catch below.
                var json = deserializedSettings
                    .Where(c => c.Key.Contains("SKRegistration"))
                    .FirstOrDefault() as Resto.Common.Plugins.TextBox;

                result = JsonConvert.DeserializeObject<SKRegistration>(json.Value);

                return result;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.ErrorLoadingSettings + " " + ex.Message);

                return new SKRegistration();
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the displayed values change; nothing is written back to the plugin settings
            // here.
            CompanyNameLabel.Content = "";
            CompanyGuidLabel.Text = Guid.Empty.ToString();
        }
    }
}
