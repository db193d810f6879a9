/*
 * Checks and extracts card numbers. Registration checks use prefix masks grouped by card length,
 * which are stored as JSON in the configs directory. Parsing pulls the digits out of magnetic
 * track data or out of the first configured regex that matches. The static constructor fixes the
 * file path and creates the file as an empty JSON object if it is missing, before either method
 * runs.
 */
using ObriRel.Front.IIkoCard5.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;


namespace ObriRel.Front.IIkoCard5
{
    public static class CardProcessor
    {
        private static readonly string _configRegisteredCardsPath;

        static CardProcessor()
        {
            _configRegisteredCardsPath = Path.Combine(
                PluginContext.Integration.GetConfigsDirectoryPath(),
                "RegisteredCardInfo.json");

            // Creates the file as "{}" so that later reads always find valid JSON with no masks.
            if (!File.Exists(_configRegisteredCardsPath))
            {
                PluginContext.Log.Info("File with registered cards info not found, creating empty...");
                var emptyDictionary = new Dictionary<int, List<string>>();
                File.WriteAllText(_configRegisteredCardsPath, JsonConvert.SerializeObject(emptyDictionary));
                PluginContext.Log.Info("File successfully created!");
            }
        }

        public static bool IsCardValidForAddingToGuestInRegistrations(string cardNumber)
        {
            try
            {
                PluginContext.Log.Info($"Starting to validate card number: {cardNumber} card lenght: {cardNumber.Length} for registration..");

                // The file is read again on every call, so edits to the masks apply without a
                // restart.
                var registeredCards = JsonConvert.DeserializeObject<Dictionary<int, List<string>>>(File.ReadAllText(_configRegisteredCardsPath));

                // Only masks stored under the card's exact length are tried, and each is anchored
                // at the start only, so it acts as a prefix pattern. With {16: ["1234"]}, the card
                // "1234567890123456" passes, while masks stored under other lengths are never
                // consulted.
                if (registeredCards.TryGetValue(cardNumber.Length, out var masks) && masks.Any(mask =>
                    {
                        var isMatch = Regex.IsMatch(cardNumber, $"^{mask}");
                        PluginContext.Log.Info($"Checking the {mask} template for the {cardNumber} card: {(isMatch ? "matches" : "does not match")}");
                        return isMatch;
                    }))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // Any failure, such as a null number or an unreadable or malformed file, makes the
                // card invalid.
                PluginContext.Log.Error("Got exception in IsCardValidForAddingToGuestInRegistrations", e);
                return false;
            }
        }
        
        /// <summary>
        /// Парсит номер карты или данные трека в соответствии с предопределенным шаблоном регулярного выражения.
        /// Метод проверяет, является ли ввод трек-кодом или номером карты,
        /// чтобы определить правильную логику парсинга.
        /// </summary>
        /// <param name="cardNumber">Строка, содержащая данные трека или номер карты.</param>
        /// <param name="isCardTrack">Логический флаг, указывающий, является ли ввод трек-кодом.</param>
        /// <returns>Распарсенный номер карты или исходный ввод, если парсинг не удался.</returns>
        /// <example>
        /// Пример использования:
        /// <code>
        /// string parsedNumber = ParseCardNumber(";1234567890?", true);
        /// </code>
        /// </example>
        public static string ParseCardNumber(string cardNumber, bool isCardTrack)
        {
            PluginContext.Log.Info($"Start processing parse card number: {cardNumber}, isCardTrack: {isCardTrack}");
            var result = string.Empty;

            if (isCardTrack)
            {
                // Takes the digits between ";" and the next "?", so ";1234567890?" gives
                // "1234567890". Input without that shape comes back unchanged.
                var match = Regex.Match(cardNumber, @";(\d+)\?");

                if (match.Success)
                {
                    result = match.Groups[1].Value;
                    PluginContext.Log.Info("Parsed card number: " + result);
                    return result;
                }

                return cardNumber;
            }

            // Group 1 of each pattern holds the card number.
            var cardPatterns = Settings.Default.RegexCardPatterns; 
            if (cardPatterns == null || cardPatterns.Count == 0)
                return cardNumber;

            foreach (var regexPattern in cardPatterns)
            {
                PluginContext.Log.Info("Card number: " + cardNumber + " , regexPattern: " + regexPattern);
                // Patterns are tried in order and the first match ends the search. If that match
                // has an empty group 1, result stays empty and the raw input is returned.
                var match = Regex.Match(cardNumber, regexPattern);
                if (match.Success)
                {
                    result = match.Groups[1].Value;
                    PluginContext.Log.Info("Parsed card number: " + result);
                    break;
                }
            }

            // When no pattern matches, the input is returned unchanged.
            if (!string.IsNullOrEmpty(result))
                return result;

            return cardNumber;
        }
    }
}
