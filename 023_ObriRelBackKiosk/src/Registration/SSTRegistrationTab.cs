/*
 * Adds a settings tab with a fixed page id, whose name is the one passed to the constructor and
 * whose content is a new SKRegistrationEditor.
 */
using Resto.Framework.UI.Common;
using System.Windows.Forms;

namespace ObriRel.Back.Kiosk.Registration
{
    internal class SSTRegistrationTab : BaseTabPage
    {
        private const string idPrefix = "SKExternalTerminalsTab";

        public SSTRegistrationTab(string baseTabName)
               : base(baseTabName)
        {
            tabHelpIndex = 2052;
        }

        public override UserControl CreateControl()
        {
            return new SKRegistrationEditor();
        }

        public override string GetTabPageName()
        {
            return tabBaseName;
        }

        public override string GetTabPageId()
        {
            return idPrefix;
        }

        /// <summary>
        /// Loading and closing do no work and always report success, so the host never blocks on
        /// this tab.
        /// </summary>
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
