/*
 * Defines a layout-option/color string pair and a tab page hosting a TerminalSettingsHost, with
 * its own help index and fixed id.
 */
using System.Windows.Forms;
using Resto.Framework.UI.Common;

namespace ObriRel.Back.Kiosk.Terminals
{
    public struct ColorPaletteModel
    {
        public ColorPaletteModel(string layoutOption, string color)
        {
            LayoutOption = layoutOption;
            Color        = color;
        }
        public string LayoutOption { get; set; }
        public string Color        { get; set; }
    } // ColorPaletteModel


	public class SSTTerminalsTab : BaseTabPage
	{
		/// <summary>
		/// Returned unchanged as the tab page id.
		/// </summary>
		private const string idPrefix = "SSTExternalTerminalsTab";

		public SSTTerminalsTab(string baseTabName) : base( baseTabName )
		{
			tabHelpIndex = 2051;
		}
		public override UserControl CreateControl()
		{
			return new TerminalSettingsHost();
		}

		public override string GetTabPageName()
		{
			return tabBaseName;
		}

		public override string GetTabPageId()
		{
			return idPrefix;
		}

		public override bool LoadData( UserControl control )
		{
			// The tab loads nothing into the host, so loading always succeeds.
			return true;
		}

		public override bool Closed( UserControl control )
		{
			// The tab never blocks closing, because it always returns true without asking the
			// host.
			return true;
		}
	}

}
