/*
 * Holds the source identifier string sent with each order request.
 */
namespace SymeVo.Plugin.Talbetia
{
    public class Consts
    {
        public const string IikoBar = "iiko_bar";
    }
}
