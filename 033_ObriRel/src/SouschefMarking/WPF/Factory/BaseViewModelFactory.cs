/*
 * Base for view-model factories, holding the logger that derived factories pass to the view models
 * they create.
 */
using ObriRel.SouchiefMarking.WPF.ViewModel;

namespace ObriRel.SouschefMarking.WPF.Factory
{
    public abstract class BaseViewModelFactory
    {
        protected readonly ILogSousChefMarkingPlugin _logger;

        protected BaseViewModelFactory(ILogSousChefMarkingPlugin logger)
        {
            _logger = logger;
        }
    }
}
