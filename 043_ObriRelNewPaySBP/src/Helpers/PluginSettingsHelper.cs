using System;
using System.Linq;
using ObriRel.NewPaySBP.Handlers;
using ObriRel.NewPaySBP.Properties;
using Resto.Front.Api;

namespace ObriRel.NewPaySBP.Helpers
{
    class PluginSettingsHelper
    {

        internal static bool PinCorrect()
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.Default.IikoPin))
                    return false;
				// This has a side effect: when it succeeds the static Credentials field is
				// replaced. When it throws, Credentials keeps its previous value and the method
				// returns false.
				NewPaySBPPlugin.Credentials = PluginContext.Operations.AuthenticateByPin(Settings.Default.IikoPin);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        internal static bool BaseUrlCorrect()
        {
            try
            {
                if (!string.IsNullOrEmpty(Settings.Default.BaseUrl) && Settings.Default.BaseUrl.Contains("https://"))
                    return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

		internal static bool CheckPayUrlCorrect()
		{
			try
			{
				if (!string.IsNullOrEmpty(Settings.Default.CheckPayUrl) && Settings.Default.CheckPayUrl.Contains("https://"))
					return true;
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
