/*
 * Manages the kiosk user's personal session and checks that this user holds a fixed set of
 * permission codes. The user is read once, in the static constructor, from the credentials current
 * at first use of the class, and is reused for the permission check. Opening and closing the
 * session are skipped whenever OperationServiceExtensions.IsDefaultPluginUser reports true.
 */
using Resto.Front.Api;
using System.Linq;
using ObriRel.Front.Kiosk.Extensions;
using Resto.Front.Api.Exceptions;

namespace ObriRel.Front.Kiosk.Services
{
    public class PersonalSessionService
    {
        private static readonly Resto.Front.Api.Data.Security.IUser _kioskUser;
        private static readonly string[] _requiredPermissions = new string[] { "F_CHO", "F_OCS", "F_OMO", "F_CS", "F_CS", "D_MD", "D_ED", "D_CD", "D_CD", "D_CAD", "D_DEP" };

        /// <summary>
        /// Runs once, before the first use of any static member; if reading the user throws, the
        /// type cannot be initialised and every later call fails with TypeInitializationException.
        /// </summary>
        static PersonalSessionService()
        {
            _kioskUser = PluginContext.Operations.GetUser(PluginContext.Operations.GetCredentials());
            PluginContext.Log.Info($"Kiosk user name: {_kioskUser.Name}, id: {_kioskUser.Id}");
        }

        public static void OpenPersonalSessionIfCafeSessionsOpen()
        {
            if (PluginContext.Operations.IsAllCafeSessionsOpen())
            {
                OpenPersonalSessionIfNeeded();
            }
        }

        public static void ValidateKioskUserRequiredPermissions()
        {
            // Passes only when the user holds all the listed codes; otherwise the thrown message
            // lists every code.
            var kioskUserHasRequiredPermissions = PluginContext.Operations.CheckPermissions(_kioskUser, _requiredPermissions);
            if (!kioskUserHasRequiredPermissions)
                throw new PermissionDeniedException($"The kiosk user does not have all required permissions! {string.Join(",", _requiredPermissions)}");
        }

        public static void OpenPersonalSessionIfNeeded()
        {
            if (OperationServiceExtensions.IsDefaultPluginUser())
                return;

            // The session is opened with the credentials of the current call, not with the user
            // cached above.
            var isPersonalSessionOpened = PluginContext.Operations.OpenPersonalSession(PluginContext.Operations.GetCredentials());

            // A false result is neither logged nor thrown, so a session that did not open passes
            // silently.
            if (isPersonalSessionOpened)
                PluginContext.Log.Info("Kiosk user personal session is successfully opened");
        }

        public static void ClosePersonalSessionIfNeeded()
        {
            if (OperationServiceExtensions.IsDefaultPluginUser())
                return;

            var isPersonalSessionClosed = PluginContext.Operations.ClosePersonalSession(PluginContext.Operations.GetCredentials());
            if(isPersonalSessionClosed)
                PluginContext.Log.Info("Kiosk user personal session is successfully closed");
        }
    }
}
