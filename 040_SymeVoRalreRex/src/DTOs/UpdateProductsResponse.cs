/*
 * Update reply whose shape matches CreateProductResponse.
 */
namespace SymeVo.RalreRex.DTOs
{
    internal class UpdateProductsResponse : CreateProductResponse
    {
    }
}
