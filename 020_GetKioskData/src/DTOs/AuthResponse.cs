/*
 * Auth reply that splits a Version into four numbers and carries the session flag, the working
 * mode and the loyalty provider name.
 */
using System;
using Get.KioskData.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.DTOs
{
    public class AuthResponse
    {
        public AuthResponse(Version version, bool sessionState, WorkingState workingMode, LoyaltyProviderType loyaltyProvider)
        {
            _version = version;
            SessionState = sessionState;
            WorkingMode = workingMode;
            // Interpolation stores the enum member's name, not its number.
            LoyaltyProvider = $"{loyaltyProvider}";
        }

        private Version _version { get; }
        public int Major => _version.Major;
        public int Minor => _version.Minor;
        public int Patch => _version.Build;
        public int Revision => _version.MinorRevision;
        public bool SessionState { get; set; }
        public WorkingState WorkingMode { get; set; }
        public string LoyaltyProvider { get; }
    }
}
