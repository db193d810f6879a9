/*
 * Creates notification view models; unlike the dialog and scan factories, it does not pass the
 * inherited logger to the view model.
 */
using ObriRel.SouchiefMarking.WPF.ViewModel;

namespace ObriRel.SouschefMarking.WPF.Factory.Notification
{
    public class NotificationViewModelFactory : BaseViewModelFactory, INotificationViewModelFactory
    {
        public NotificationViewModelFactory(ILogSousChefMarkingPlugin logger) : base(logger)
        {
        }

        public INotificationViewModel Create(string message, string title)
        {
            return new NotificationViewModel(message, title);
        }
    }
}
