namespace SymeVo.FensaRix.Enums
{
    /// <summary> The response status on the request of loyalty. </summary>
    public enum StatusCode
    {
        /// <summary> Loyalty responds: Error. </summary>
        Error = 0,

        /// <summary> Loyalty responds: Request completed successfully. </summary>
        Success,

        /// <summary> Loyalty responds: unknow error. </summary>
        UnknowError,

        /// <summary> Loyalty responds: Token not found. </summary>
        TokenNotFound
    }

}
