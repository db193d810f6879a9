using System;
using System.ComponentModel;

namespace ObriRel.SouchiefMarking.WPF.ViewModel
{
    public interface IMarkingScanningWindowViewModel : IViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Отсканированная метка
        /// </summary>
        string Mark { get; set; }
        
        /// <summary>
        /// Результат прошла ли проверка на допустимость пробить данную позицию товара
        /// </summary>
        bool IsMarkValid { get; set; }
        
        /// <summary>
        /// Raised when the window should take focus back so the next scan reaches it.
        /// </summary>
        event Action RequestWindowFocus;
    }
}
