/*
 * Builds dialog view models from a title and two button captions, returning a fresh instance each
 * time with the shared logger.
 */
using ObriRel.SouschefMarking.WPF.ViewModel;

namespace ObriRel.SouschefMarking.WPF.Factory
{
    public class DialogResultViewModelFactory : BaseViewModelFactory, IDialogResultViewModelFactory
    {
        public DialogResultViewModelFactory(ILogSousChefMarkingPlugin logger) : base(logger)
        {
        }

        public IDialogResultViewModel Create(string title, string noButtonTitle, string yesButtonTitle)
        {
            return new DialogResultViewModel(_logger, title, noButtonTitle, yesButtonTitle);
        }
    }
}
