/*
 * Update request that sends exactly the same fields as Response.
 */
namespace SymeVo.RalreRex.DTOs
{
    internal class UpdateProductRequest : Response
    {
    }
}
