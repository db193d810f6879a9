/*
 * View-model base contract: change notification plus events asking its window to minimize or
 * normalize.
 */
using System;
using System.ComponentModel;

namespace ObriRel.SouchiefMarking.WPF.ViewModel
{
    public interface IViewModelBase : INotifyPropertyChanged
    {
        event Action MinimizeWindow;
        event Action NormalizeWindow;
    }
}
