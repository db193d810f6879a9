namespace ObriRel.Front.Kiosk.DTO.Enums
{
    /// <summary>
    /// Error code sent to the kiosk when another plugin's error carries none.
    /// </summary>
    public enum ApiErrorTypeEnum : short
    {
        Unknown = -32000
    }

    /// <summary>
    /// JSON-RPC error codes of the kiosk connection.
    /// </summary>
    public static class CommonErrorCodes
    {
        public const int InternalError = -32603;
    }
}
