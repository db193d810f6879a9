using System;

namespace SymeVo.WelsaRix.Structures
{
    /// <summary>A product as the service knows it: its id.</summary>
    public class Product
    {
        public Guid Id { get; set; }
    }

    /// <summary>A product size as the service knows it: its id (none for products without sizes).</summary>
    public struct Size
    {
        public Guid Id { get; set; }
    }
}
