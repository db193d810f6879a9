namespace SymeVo.FensaRix.DTOs
{
    /// <summary> Class, which represent response on any error request. </summary>
    class ErrorResponse : Response { }
}
