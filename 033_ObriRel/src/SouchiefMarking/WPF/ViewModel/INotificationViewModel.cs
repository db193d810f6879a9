namespace ObriRel.SouchiefMarking.WPF.ViewModel
{
    /// <summary>
    /// A message window with one button that closes it.
    /// </summary>
    public interface INotificationViewModel : IViewModelBase
    {
        string Message { get; }
        string WindowTitle { get; }
    }
}
