/*
 * Holds one order product line as plain data, copying from the front's order item only the product
 * id, the size id when present, and the amount. The empty constructor leaves every property unset.
 */
using Resto.Front.Api.Data.Orders;
using SymeVo.WelsaRix.Structures;

namespace SymeVo.WelsaRix.DTOs
{
    public class ItemDto
    {
        public Product Product { get; set; }
        public Size? Size { get; set; }
        public decimal Amount { get; set; }

        public ItemDto() { }

        public ItemDto(IOrderProductItem orderProductItem)
        {
            Product = new Product { Id = orderProductItem.Product.Id };
            Size = orderProductItem.Size is null ? default(Size?) : new Size
            {
                Id = orderProductItem.Size.Id
            };
            Amount = orderProductItem.Amount;
        }
    }
}
