/*
 * Outcome held in Response.Code; Error has value 0 and Success has value 1.
 */
namespace ObriRel.NewPaySBP.DTOs
{
    public enum ResponseStatusTypes
    {
        Error,

        Success,
    }
}
