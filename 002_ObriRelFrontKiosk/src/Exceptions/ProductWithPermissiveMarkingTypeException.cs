/*
 * Declares an exception that records a product's id and name and builds its message from both.
 */
using System;

namespace ObriRel.Front.Kiosk.Exceptions
{
    /// <summary>
    /// Исключение, возникающее при попытке создания продукта с разрешающим типом маркировки.
    /// </summary>
    public class ProductWithPermissiveMarkingTypeException : Exception
    {
        /// <summary>
        /// Message is formatted from both arguments at construction, so later changes to the
        /// settable properties do not alter it.
        /// </summary>
        public ProductWithPermissiveMarkingTypeException(
            Guid productId, string productName)
            : base(
                $"No need construct product id: {productId} name: {productName} with marking support type Permissive")
        {
            ProductId = productId;
            ProductName = productName;
        }

        public Guid ProductId { get; set; }

        public string ProductName { get; set; }
    }
}
