/*
 * Three kinds of marked product; TagsInfo gives DraftBeer the litre unit.
 */
namespace ObriRel.MarkingExternalOperation.Models.DTOs
{
    public enum MarkingProductType
    {
        BottleBeer,
        DraftBeer,
        Water
    }
}
