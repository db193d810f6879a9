using System;
using System.Threading;
using System.Windows;
using ObriRel.SouchiefMarking.WPF.ViewModel;
using ObriRel.SouschefMarking.WPF.ViewModel;

namespace ObriRel.SouchiefMarking.WPF.View
{
    /// <summary>
    /// Opens the window of a view model modally and returns when it is closed, so the caller reads
    /// the view model's result right after Show.
    /// </summary>
    public sealed class WindowsShower : IWindowsShower
    {
        public void Show(IViewModelBase viewModel)
        {
            // Windows live on the front's UI thread; without one (no WPF application) they get an
            // STA thread of their own.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                dispatcher.Invoke(() => ShowWindow(viewModel));
                return;
            }

            var thread = new Thread(() => ShowWindow(viewModel));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        private static void ShowWindow(IViewModelBase viewModel)
        {
            Window window;
            switch (viewModel)
            {
                case IMarkingScanningWindowViewModel _:
                    window = new MarkingScanningWindow();
                    break;
                case IDialogResultViewModel _:
                    window = new DialogResultWindow();
                    break;
                case INotificationViewModel _:
                    window = new NotificationWindow();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewModel), viewModel.GetType().Name, "No window for this view model");
            }

            var baseWindow = (IBaseWindow)window;
            Action minimize = baseWindow.OnMinimizeWindow;
            Action normalize = baseWindow.OnNormalizeWindow;
            viewModel.MinimizeWindow += minimize;
            viewModel.NormalizeWindow += normalize;
            window.DataContext = viewModel;
            window.Topmost = true;
            window.ShowDialog();
            viewModel.MinimizeWindow -= minimize;
            viewModel.NormalizeWindow -= normalize;
        }
    }
}
