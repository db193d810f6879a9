/*
 * Carries a verification code, whether it was verified, its type and the identifier it belongs to.
 * The empty constructor leaves every property at its default for setting later.
 */
using Get.Component.KioskExternalOperations.Enums;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class VerificationData
    {
        public string Code { get; set; }
        public bool Verified { get; set; }
        public VerificationType Type { get; set; }
        public IdentifierType IdentifierType { get; set; }
        public string Identifier { get; set; }

        /// <summary>
        /// In this parameter list the identifier comes before its type, unlike the property order
        /// above.
        /// </summary>
        public VerificationData(string code,
            bool verified,
            VerificationType type,
            string identifier,
            IdentifierType identifierType)
        {
            Code = code;
            Verified = verified;
            Type = type;
            IdentifierType = identifierType;
            Identifier = identifier;
        }

        public VerificationData() { }
    }
}
