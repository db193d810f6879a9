/*
 * Supplies a back-office navigation bar with a menu group of three settings tabs, rebuilt on each
 * read of MenuGroup. The getter sets the resource culture, stores the assembly's Guid in the
 * static AssemblyId, then builds the tabs only if the settings config loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using Resto.BackApi.Core.Plugin;
using Resto.BackApi.Core;
using System.Windows;
using ObriRel.Back.Kiosk.GeneralSettings;
using ObriRel.Back.Kiosk.Registration;
using ObriRel.Back.Kiosk.Terminals;

namespace ObriRel.Back.Kiosk
{
	public class ConfigurationPlugin : INavBarPlugin
	{
        /// <summary>
        /// Static and refilled from the assembly's GuidAttribute on every MenuGroup read, so other
        /// code can read it afterwards.
        /// </summary>
        public static Guid AssemblyId;

		public MenuGroup MenuGroup
		{
			get
			{
                // Set before the tabs are built so their resource titles use the current thread's
                // culture.
                ObriRel.Back.Kiosk.Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentCulture;

                if(!Guid.TryParse(Assembly.GetExecutingAssembly().GetCustomAttribute<GuidAttribute>().Value, out AssemblyId))
                {
                    // A parse failure is only reported, and the getter still goes on to load the
                    // settings.
                    System.Windows.Forms.MessageBox.Show("Failed getting AssemblyId");
                }

                if (AssemblySettings.SettingsLoader.LoadConfig())
                {
                        var tabList = new List<BaseMenuItem>
                        {
                            new MenuItem(new SSTTerminalsTab(Properties.Resources.TerminalsSettings), Properties.Resources.TerminalsSettings),
                            new MenuItem(new SSTGeneralSettingsTab(Properties.Resources.GeneralSettings), Properties.Resources.GeneralSettings),
                            new MenuItem(new SSTRegistrationTab(Properties.Resources.Registration), Properties.Resources.Registration)
                        };
                        return new MenuGroup("FenvoDex", tabList.ToArray(), "RalsaZa_SST_PluginGroup");
                }

                // Returned when the config fails to load, so no menu group is offered.
                return null;
            }
		}

		public void SetAdapter(IPluginAdapter adapter)
		{
		}
	}
}
