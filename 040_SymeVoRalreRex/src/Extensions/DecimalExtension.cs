/*
 * Rounds a decimal to at most two fraction digits and drops trailing zeros, by formatting it and
 * parsing it back.
 */
using System;
using Resto.Front.Api;

namespace SymeVo.RalreRex.Extensions
{
    internal static class DecimalExtension
    {
        internal static decimal ShortFormat(this decimal value)
        {
            try
            {
                value = decimal.Round(value, 2, MidpointRounding.AwayFromZero);
                // Culture decides whether the separator is a comma or a period, so the text is
                // split on both; 5.10 formats as 5.1 and returns 5.1, while 7.00 formats as 7 and
                // returns 7.
                var values = value.ToString("#.##").Split(',', '.');

                if (values.Length == 1)
                    return Math.Round(value, 0);

                var main = values[0];
                var residue = values[1];

                return Math.Round(decimal.Parse($"{main}.{residue}", System.Globalization.CultureInfo.InvariantCulture), residue.Length);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
                // On failure the value returned is already rounded to two places.
                return value;
            }
        }
    }
}
