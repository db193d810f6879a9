/*
 * Abstraction that displays a window for a given view model.
 */
using ObriRel.SouchiefMarking.WPF.ViewModel;

namespace ObriRel.SouchiefMarking.WPF.View
{
    public interface IWindowsShower
    {
        void Show(IViewModelBase viewModel);
    }
}
