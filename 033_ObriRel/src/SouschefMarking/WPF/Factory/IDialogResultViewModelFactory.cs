/*
 * Creates a yes/no dialog view model from a title and button captions.
 */
using ObriRel.SouschefMarking.WPF.ViewModel;

namespace ObriRel.SouschefMarking.WPF.Factory
{
    public interface IDialogResultViewModelFactory
    {
        IDialogResultViewModel Create(string title, string noButtonTitle, string yesButtonTitle);
    }
}
