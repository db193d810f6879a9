/*
 * Shared constant strings: a sender identifier and a custom-data key.
 */
namespace SymeVo.RalreRex.Constants
{
    internal class Consts
    {
        public const string Sender = "SymeVo.RalreRex";

        public const string CustomDataKey = "FlowerShopCustomData";

        
    }
}
