/*
 * Tab page that hosts an SSTMenuEditor. CreateControl builds the editor, and LoadData and Closed
 * cast their argument back to SSTMenuEditor, so they expect the control that CreateControl
 * returned.
 */
using System.Windows.Forms;
using Resto.Framework.UI.Common;

namespace ObriRel.Back.Kiosk
{
    public class SSTMenuTab : BaseTabPage
    {
        public SSTMenuTab(string baseTabName) : base(baseTabName)
        {
            tabHelpIndex = 2050;
        }

        public override UserControl CreateControl()
        {
            return new SSTMenuEditor();
        }
        public override string GetTabPageName()
        {
            return tabBaseName;
        }

        public override string GetTabPageId()
        {
            return "SSTExternalHierarchyTab";
        }

        public override bool LoadData(UserControl control)
        {
            ((SSTMenuEditor)control).LoadData();
            return true;
        }

        public override bool Closed(UserControl control)
        {
            // Whether the tab may close is up to the editor's TryClose.
            return ((SSTMenuEditor)control).TryClose();
        }
    }

}
