namespace SymeVo.QualityMark.QualityMark
{
    /// <summary>What a swiped card or scanned QR is: a live QR/card, an expired QR, or not a guest's.</summary>
    public enum CheckQRResultType
    {
        None,
        Active,
        Expired
    }
}
