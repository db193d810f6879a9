/*
 * Validates the plugin's settings at startup. CheckSettings runs CheckSettingsVersion, which reads
 * the first setting stored under settingId as JSON text, deserializes it into SettingsData and
 * compares its major.minor version with the executing assembly's. CheckSettings then rejects an
 * iikoCard loyalty provider unless CloseOrderMode is OnlyDelivery or All. Both checks always run,
 * and either can make the result false. The parsed settings stay in the static field instance only
 * when they carry a matching version.
 */
using Get.KioskData;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Linq;
using System.Reflection;

namespace ObriRel.Front.Kiosk.iiko
{
    public class SettingsLoader
    {
        /// <summary>
        /// Version parts from the latest AreVersionsEquals call, kept in static fields for its log
        /// messages.
        /// </summary>
        static string[] versioninfo;
        static string versionMajor;
        static string vesrionMinor;

        /// <summary>
        /// Created by the static field initializer, so the constructor, and with it the two ids
        /// below, runs when the type is first used, before settingId is read.
        /// </summary>
        private static readonly SettingsLoader _instance = new SettingsLoader();

        public static SettingsLoader Instance{ get => _instance; }


        private static SettingsData instance;

        public static Guid assemblyId;
        public static Guid settingId;

        public SettingsLoader() 
        {
            assemblyId = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");
            settingId = new Guid("be6d79c4-5ee7-4473-a5ac-1fbea3117339");
        }

        /// <summary>
        /// Метод проверяет настройки плагина на корректность
        /// </summary>
        /// <returns>
        /// Возвращает 
        /// true - если настройки корректны,
        /// false - если есть ошибки в настройках
        /// </returns>
        public static bool CheckSettings()
        {
            bool checkResults = true;

            checkResults = CheckSettingsVersion();

            // Runs even when the version check failed, so its message can appear alongside the
            // version error.
            if (string.Equals(FenvoDexPlugin.GlobalSettings.Get(s => s.LoyaltyProvider), "iikoCard", StringComparison.InvariantCultureIgnoreCase) &&
                !FenvoDexPlugin.CloseOrderMode.Equals(CloseOrderMode.OnlyDelivery) &&
                !FenvoDexPlugin.CloseOrderMode.Equals(CloseOrderMode.All))
            {
                PluginContext.Operations.AddErrorMessage(
                                    "The plugin cannot be launched, the iikoCard loyalty system can only work with the CloseOrderMode.OnlyDelivery or CloseOrderMode.All parameter enabled.",
                                     "FenvoDex");
                PluginContext.Log.Error("The plugin cannot be launched, the iikoCard loyalty system can only work with the CloseOrderMode.OnlyDelivery or CloseOrderMode.All parameter enabled.");
                checkResults = false;
            }
            return checkResults;
        }

        private static bool CheckSettingsVersion()
        {
            try
            {
                PluginContext.Log.Info("Plugin versioning check has been started.");

                PluginContext.Log.Info($"assemblyId - {assemblyId}");
                
                Resto.Front.Api.Data.Settings.IPluginSettings settings = PluginContext.Integration.ObriRelSettings(settingId);
                
                if (settings == null)
                {
                    PluginContext.Operations.AddErrorMessage("Plugin has no configuration. Please run BackOffice with the ObriRel.Back.Kiosk plugin to create a config file.", "FenvoDex");
                    throw new Exception("Plugin has no configuration. Please run BackOffice with the ObriRel.Back.Kiosk plugin to create a config file.");
                }
                
                // Only the first setting is read, as a TextBox. If it is another type, the cast
                // yields null and reading Value throws, which ends in the outer catch returning
                // false.
                Resto.Front.Api.Data.Settings.TextBox settingTextBox =
                    settings.GetSettings().First() as Resto.Front.Api.Data.Settings.TextBox;
                SettingsData sets = null;
                try
                {
                    try
                    {
                        sets = JsonConvert.DeserializeObject<SettingsData>(settingTextBox.Value);
                    }
                    catch (Exception)
                    {
                        // Fallback for a value stored as a quoted JSON string: the first and last
                        // characters are dropped and every backslash removed, so
                        // "{\"Version\":\"1.2\"}" with its surrounding quotes becomes
                        // {"Version":"1.2"}.
                        sets = JsonConvert.DeserializeObject<SettingsData>(settingTextBox.Value.Substring(1, settingTextBox.Value.Length - 2).Replace("\\", ""));
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error(string.Format("Error while deserializing settings: {0}", ex));
                }


                PluginContext.Log.Info("FenvoDex settings:\n" + settingTextBox.Value);

                // If both attempts failed, sets is null and reading instance.Version throws, which
                // the outer catch turns into false.
                instance = sets;

                if (!string.IsNullOrEmpty(instance.Version))
                {
                    if (!AreVersionsEquals(instance.Version))
                    {
                        instance = null;
                        PluginContext.Operations.AddErrorMessage("Plugin versions do not match. Contact support", "FenvoDex");
                        throw new Exception("Plugin versions do not match. Contact support");
                    }
                }
                else
                {
                    // Settings without a version are discarded, yet the check still returns true.
                    instance = null;
                }


                return true;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(string.Format("{0}", ex));
                instance = null;
                return false;
            }
        }

        /// <summary>
        /// Проверяет версию храняюзуюся в настройках и версию сборки на равентвН
        /// </summary>
        static bool AreVersionsEquals(string Version)
        {
            versioninfo = Version.Split('.');
            versionMajor = versioninfo[0];
            vesrionMinor = versioninfo[1]; 

            // Major and minor are each padded to three digits and joined, so "1.2" becomes
            // "001002", parsed as 1002; parts after the second, such as a build number, are
            // ignored. A string without a dot throws IndexOutOfRangeException and a non-numeric
            // part throws FormatException, both caught in CheckSettingsVersion.
            int numbVersion = int.Parse(int.Parse(versioninfo[0]).ToString("000") + int.Parse(versioninfo[1]).ToString("000"));
            // The assembly version is encoded the same way from its Major and Minor.
            int plvewrsion = int.Parse(Assembly.GetExecutingAssembly().GetName().Version.Major.ToString("000") + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString("000"));

            // Under this encoding 24 is assembly version 0.24 and 23 is settings version 0.23;
            // this one pair is accepted although it differs.
            if (plvewrsion == 24 && numbVersion == 23)
                return true;
            else if (plvewrsion != numbVersion) 
            {
                PluginContext.Log.Error("\"FenvoDex\" Plugin: Versions are not equal: front version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString()
                    + ", version from settings:  " + versionMajor + "." + vesrionMinor);
                return false;
            }
            else
            {
                PluginContext.Log.Info("\"FenvoDex\" Plugin: Versions are equal: front version: " + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()
                    + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString()
                    + ", version from settings:" + versionMajor + "." + vesrionMinor);

                return true;
            }
        }
    }
}
