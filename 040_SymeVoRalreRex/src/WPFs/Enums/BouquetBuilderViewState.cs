namespace SymeVo.RalreRex.WPFs.Enums
{
    /// <summary>
    /// Перечисление состояний представления для конструктора букетов.
    /// </summary>
    public enum BouquetBuilderViewState
    {
        /// <summary>
        /// Состояние, когда создается новый букет.
        /// </summary>
        CreateBouquet,

        /// <summary>
        /// Состояние, когда обновляется существующий букет.
        /// </summary>
        UpdateBouquet
    }
}
