/*
 * A yes/no dialog view model. The constructor sets the window title and both button captions, and
 * wires the two commands. Each command stores the choice in DialogResult (true for yes, false for
 * no) and then closes the window passed as the command parameter. The result is set before the
 * close, so it is already in place once the window has closed. The three caption properties raise
 * PropertyChanged on every set so bound views refresh, while DialogResult is a plain auto-property
 * with no notification.
 */
using ObriRel.SouchiefMarking.WPF;
using ObriRel.SouchiefMarking.WPF.ViewModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace ObriRel.SouschefMarking.WPF.ViewModel
{
    public interface IDialogResultViewModel : IViewModelBase
    {
        bool DialogResult { get; set; }
        string NoButtonTitle { get; set; }
        ICommand NoCommand { get; }
        string WindowTitle { get; set; }
        string YesButtonTitle { get; set; }
        ICommand YesCommand { get; }
    }

    public class DialogResultViewModel : IDialogResultViewModel
    {
        private readonly ILogSousChefMarkingPlugin _logger;
        private string _noButtonTitle;
        private string _yesButtonTitle;
        private string _title;

        /// <summary>
        /// Captions go straight into the backing fields, so no PropertyChanged fires during
        /// construction.
        /// </summary>
        public DialogResultViewModel(ILogSousChefMarkingPlugin logger, string title, string noButtonTitle, string yesButtonTitle)
        {
            _logger = logger;
            _title = title;
            _noButtonTitle = noButtonTitle;
            _yesButtonTitle = yesButtonTitle;

            _logger = logger;
            YesCommand = new RelayCommand(OnYesCommand, null);
            NoCommand = new RelayCommand(OnNoCommand, null);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public event System.Action MinimizeWindow;
        public event System.Action NormalizeWindow;

        public bool DialogResult { get; set; }

        public ICommand NoCommand { get; }
        public ICommand YesCommand { get; }

        public string WindowTitle
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }

        public string NoButtonTitle
        {
            get => _noButtonTitle;
            set
            {
                _noButtonTitle = value;
                OnPropertyChanged(nameof(NoButtonTitle));
            }
        }


        public string YesButtonTitle
        {
            get => _yesButtonTitle;
            set
            {
                _yesButtonTitle = value;
                OnPropertyChanged(nameof(YesButtonTitle));
            }
        }


        void OnYesCommand(object sender)
        {
            DialogResult = true;
            CloseWindow(sender);
        }

        void OnNoCommand(object sender)
        {
            DialogResult = false;
            CloseWindow(sender);
        }

        /// <summary>
        /// The command parameter must be the dialog's Window. For any other value, including null,
        /// the method returns without closing, though DialogResult has already been set by the
        /// caller.
        /// </summary>
        void CloseWindow(object sender)
        {
            if (!(sender is Window window))
            {
                return;
            }
            window.Close();
        }
        /// <summary>
        /// The setters pass their own name through nameof. When this is called with no argument
        /// from inside a property, CallerMemberName fills in that property's name. The
        /// null-conditional invoke does nothing while no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
