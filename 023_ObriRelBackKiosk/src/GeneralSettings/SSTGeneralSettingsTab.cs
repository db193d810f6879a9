/*
 * Registers the general settings page as a tab. The base class gets the tab name and help index
 * 2051, the page content is a new GeneralSettingsHost, and loading or closing reports success
 * without touching the control.
 */
using Resto.Framework.UI.Common;
using System.Windows.Forms;

namespace ObriRel.Back.Kiosk.GeneralSettings
{
    public class SSTGeneralSettingsTab : BaseTabPage
    {
        /// <summary>
        /// Returned as the page id, so the id stays the same whatever tab name is passed in.
        /// </summary>
        private const string idPrefix = "SSTExternalGeneralSettingsTab";

        public SSTGeneralSettingsTab(string baseTabName) : base(baseTabName)
        {
            tabHelpIndex = 2051;
        }

        public override UserControl CreateControl()
        {
            return new GeneralSettingsHost();
        }

        public override string GetTabPageName()
        {
            return tabBaseName;
        }

        public override string GetTabPageId()
        {
            return idPrefix;
        }

        public override bool LoadData(UserControl control)
        {
            return true;
        }

        public override bool Closed(UserControl control)
        {
            return true;
        }
    }
}
