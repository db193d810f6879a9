using ObriRel.SouchiefMarking.WPF.ViewModel;

namespace ObriRel.SouschefMarking.WPF.Factory.Notification
{
    public interface INotificationViewModelFactory
    {
        /// <summary>
        /// Argument order is message first, then title.
        /// </summary>
        INotificationViewModel Create(string message, string title);
    }
}
