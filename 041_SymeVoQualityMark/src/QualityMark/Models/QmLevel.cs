namespace SymeVo.QualityMark.QualityMark.Models
{
    /// <summary>A loyalty level as the server lists it (levels).</summary>
    public class QmLevel
    {
    }
}
