/*
 * Builds an EAN-13 style barcode string: the configured prefix, the article left-padded with zeros
 * to five digits, the fixed suffix 00001, and then a check digit.
 */
using SymeVo.RalreRex.Properties;

namespace SymeVo.RalreRex.Helpers
{
    internal class BarcodeHelper
    {
        internal static string GetEan13(string article)
        {
            string zeros = string.Empty;

            for (int j = 5 - article.Length; j > 0; j--)
            {
                zeros += "0";
            }

            string ean = Settings.Default.BarcodePrefixeForPieceGoods + zeros + article + "00001";

            int chckSum = (int.Parse(ean[1].ToString()) + int.Parse(ean[3].ToString()) + 
                           int.Parse(ean[5].ToString()) + int.Parse(ean[7].ToString()) +
                           int.Parse(ean[9].ToString()) + int.Parse(ean[11].ToString())) * 3 +
                          int.Parse(ean[0].ToString()) + int.Parse(ean[2].ToString()) + 
                          int.Parse(ean[4].ToString()) + int.Parse(ean[6].ToString()) +
                          int.Parse(ean[8].ToString()) + int.Parse(ean[10].ToString());

            // The check digit is what lifts the weighted sum to a multiple of ten. With prefix 21,
            // article 123 gives 210012300001, a sum of 18, and check digit 2.
            chckSum = chckSum % 10 != 0 ? 10 - chckSum % 10 : chckSum % 10;

            ean += chckSum;
            return ean;
        }
    }
}
