/*
 * Keeps the last VAT reason code response as JSON in a file in the plugin configs directory, and
 * keeps the time of the last update in memory. The constructor makes sure the file exists, Save
 * overwrites it, TryGet reads it back and Clear deletes it. The timestamp is set only through
 * SaveTimeUpdate and is never written to the file.
 */
using System;
using System.IO;
using System.Text.Json;
using ObriRel.MongoliaFiscalService.DTOs;
using ObriRel.MongoliaFiscalService.Interfaces;
using Resto.Front.Api;

namespace ObriRel.MongoliaFiscalService.Services
{
    public class VatReasonCodeCache : IVatReasonCodeCache
    {
        private readonly string _cacheFilePath;
        private readonly JsonSerializerOptions _jsonOptions;
        /// <summary>
        /// Stays null until SaveTimeUpdate is first called. It is lost on restart, and Clear does
        /// not reset it.
        /// </summary>
        private DateTime? _lastUpdate;
        public VatReasonCodeCache(JsonSerializerOptions jsonOptions)
        {
            _jsonOptions = jsonOptions;
            var cachePath = PluginContext.Integration.GetConfigsDirectoryPath();
            _cacheFilePath = Path.Combine(cachePath, "vat_reason_codes.json");
            if (!File.Exists(_cacheFilePath))
            {
                File.WriteAllText(_cacheFilePath, "");
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the file is missing, blank or unreadable, when it
        /// holds malformed JSON, or when the parsed response has no Data.
        /// </summary>
        public bool TryGet(out VatReasonCodeResponse response)
        {
            response = null;

            if (!File.Exists(_cacheFilePath))
                return false;

            try
            {
                var json = File.ReadAllText(_cacheFilePath);
                if (string.IsNullOrWhiteSpace(json))
                    return false;

                response = JsonSerializer.Deserialize<VatReasonCodeResponse>(json, _jsonOptions);
                if (response?.Data == null)
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Save(VatReasonCodeResponse response)
        {
            File.WriteAllText(_cacheFilePath, JsonSerializer.Serialize(response, _jsonOptions));
        }

        public void SaveTimeUpdate()
        {
            _lastUpdate = DateTime.UtcNow;
        }

        public DateTime? GetLastUpdate()
        {
            return _lastUpdate;
        }

        public void Clear()
        {
            if (File.Exists(_cacheFilePath))
            {
                File.Delete(_cacheFilePath);
            }
        }
    }
}
