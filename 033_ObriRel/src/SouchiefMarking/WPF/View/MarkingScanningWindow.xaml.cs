/*
 * Code-behind of the scan window: it keeps keyboard focus in the mark box, both at load and
 * whenever the view model asks for it, so the scanner's input lands there.
 */
using System;
using System.Windows;
using ObriRel.SouchiefMarking.WPF.ViewModel;

namespace ObriRel.SouchiefMarking.WPF.View
{
    /// <summary>
    /// The scan window: the scanner types the mark into the box and ends it with Enter.
    /// </summary>
    public partial class MarkingScanningWindow : Window, IBaseWindow
    {
        public MarkingScanningWindow()
        {
            InitializeComponent();
            // Focus is set on Loaded, because the box is not yet part of a shown window inside the
            // constructor.
            Loaded += (s, e) => MarkBox.Focus();
            DataContextChanged += (s, e) =>
            {
                // The handler moves from the old view model to the new one, so a replaced view
                // model no longer pulls focus to this window.
                if (e.OldValue is IMarkingScanningWindowViewModel oldViewModel) oldViewModel.RequestWindowFocus -= OnRequestWindowFocus;
                if (e.NewValue is IMarkingScanningWindowViewModel newViewModel) newViewModel.RequestWindowFocus += OnRequestWindowFocus;
            };
        }

        private void OnRequestWindowFocus()
        {
            // Activate brings the window forward first, then the box gets keyboard focus for the
            // next scan.
            Activate();
            MarkBox.Focus();
        }

        public void OnMinimizeWindow() => WindowState = WindowState.Minimized;
        public void OnNormalizeWindow() => WindowState = WindowState.Normal;
    }
}
