/*
 * Converts a typed request into a string.
 */
namespace ObriRel.AlfaSBP.ApiClient.Interfaces
{
    public interface IRequestFormBuilder<TRequest>
    {
        string Build(TRequest request);
    }
}
