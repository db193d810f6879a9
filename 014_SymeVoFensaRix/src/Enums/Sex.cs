namespace SymeVo.FensaRix.Enums
{
    /// <summary> Enumeration including sexes that can be used in the application. </summary>
    public enum Sex
    {
        /// <summary> Sex is not defined. </summary>
        NotDefined = 0,

        /// <summary> Male. </summary>
        Male = 1,

        /// <summary> Female. </summary>
        Female = 2,
    }
}
