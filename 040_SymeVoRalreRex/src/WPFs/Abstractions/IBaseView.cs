namespace SymeVo.RalreRex.WPFs.Abstractions
{
    /// <summary>
    /// Интерфейс для базового представления с методами для изменения состояния окна.
    /// </summary>
    internal interface IBaseView
    {
        /// <summary>
        /// Метод для минимизации окна.
        /// </summary>
        void OnMinimizeWindow();

        /// <summary>
        /// Метод для восстановления окна до нормального состояния.
        /// </summary>
        void OnNormalizeWindow();
    }
}
