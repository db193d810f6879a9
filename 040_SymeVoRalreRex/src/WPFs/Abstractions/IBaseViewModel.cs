using System;
using System.ComponentModel;

namespace SymeVo.RalreRex.WPFs.Abstractions
{
    /// <summary>
    /// Интерфейс для базовой модели представления с событиями изменения состояния окна.
    /// </summary>
    internal interface IBaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Событие, вызываемое при необходимости минимизации окна.
        /// </summary>
        event Action MinimizeWindow;

        /// <summary>
        /// Событие, вызываемое при необходимости восстановления окна до нормального состояния.
        /// </summary>
        event Action NormalizeWindow;
    }
}
