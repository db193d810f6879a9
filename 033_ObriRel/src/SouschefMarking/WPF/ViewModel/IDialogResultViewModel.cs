/*
 * Dialog view model that exposes the chosen result as a settable bool.
 */
using ObriRel.SouchiefMarking.WPF.ViewModel;

namespace ObriRel.SouschefMarking.WPF.ViewModel
{
    public interface IDialogResultViewModel : IViewModelBase
    {
        /// <summary>
        /// Выбранный результат диалога
        /// </summary>
        bool DialogResult { get; set; }
    }
}
