namespace Get.Plugins.StoreCheck.Dto
{
    /// <summary>An ingredient of an assembled product (or a good, assembled from itself), as cached.</summary>
    public class ChartProduct
    {
        public string AssemblyChartId { get; set; }
        public string ProductId { get; set; }
        public string AssembledProductId { get; set; }
        public double? ActualQuantity { get; set; }
        public string ProductName { get; set; }
    }

    /// <summary>A line of the inventory form: the product and the quantity counted.</summary>
    public class InventoryItem
    {
        public string ProductName { get; set; }
        public string ProductId { get; set; }
        public double? ActualQuantity { get; set; }
    }
}
