using System;
using System.Globalization;
using Get.Plugins.BravaTec.Properties;

using Resto.Front.Api;

namespace Get.Plugins.BravaTec.Helpers
{
    /// <summary>
    /// Класс для работы с дробными числами
    /// </summary>
    public static class DecimalConverted
    {
        /// <summary>
        /// Получить округленное до количества десятичных мест дробное число
        /// </summary>
        /// <param name="incomingDigit">Дробное число</param>
        /// <returns>Округленное число</returns>
        public static decimal GetFloatingPointNumber(this decimal incomingDigit)
        {
            try
            {
                // Any setting other than 2 gives three places. Example: 2 turns 1.005 into 1.01
                // and 1.004 into 1.00.
                var placesAfterZero = Settings.Default.NumberOfDecimalPlaces == 2 ? "00" : "000";

                // The value is formatted and parsed with the invariant culture, so the decimal
                // separator does not depend on the locale.
                return decimal.Parse(incomingDigit.ToString("0." + placesAfterZero, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            catch (Exception exception)
            {
                PluginContext.Log.Error("Got exception in GetFloatingPointNumber", exception);
                throw;
            }
        }
    }
}
