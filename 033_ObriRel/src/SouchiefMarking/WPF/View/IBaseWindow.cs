/*
 * Window-side contract for reacting to minimize and normalize requests.
 */
namespace ObriRel.SouchiefMarking.WPF.View
{
    public interface IBaseWindow
    {
        void OnMinimizeWindow();
        void OnNormalizeWindow();
    }
}
