/*
 * Picks today's toilet code from a JSON file read through DebugHelper, creating an empty file when
 * none exists. Each entry is checked in memory: inconsistent date, number or month settings remove
 * it, and an unknown data type is rewritten to Text; the file itself is not written back. Entries
 * with a date range covering now and a matching print time window are tried first; entries with a
 * day-of-month number and a matching month parity are tried next. Null is returned when the file
 * cannot be created, holds no codes, or nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.KioskData.DTOs.Toilet;
using Get.KioskData.Enums;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Helpers;
using ObriRel.Front.Kiosk.iiko;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Services
{
    internal class ToiletService
    {
        private const string _fileName = "toiletCodes";

        internal static CodeInfo GetToiletCode()
        {
            if (!DebugHelper.ExistsFile(_fileName))
                DebugHelper.DumpToFile(_fileName, new ToiletCodes() { Codes = new List<CodeInfo>() });

            // Checked again because the dump above may not have produced a file.
            if (!DebugHelper.ExistsFile(_fileName))
            {
                PluginContext.Log.Error($"Failed to read or create toilet codes file.");
                return null;
            }

            var data = DebugHelper.LoadFromFile<ToiletCodes>(_fileName);
            if (data == null || data.Codes == null || data.Codes.Count == 0)
            {
                PluginContext.Log.Warn($"Toilet codes not found or data incorrect.");
                return null;
            }

            // The loop runs over a copy because entries are removed from data.Codes inside it;
            // removing from the list being enumerated would throw.
            var codes = new List<CodeInfo>(data.Codes);
            foreach (var item in codes)
            {
                // Number is nullable: a null Number fails this test, so an entry with no start
                // date and a null Number is kept here and can only fail to match later.
                if (string.IsNullOrEmpty(item.StartDate) && item.Number == 0)
                {
                    data.Codes.Remove(item);
                    PluginContext.Log.Error($"Toilet code {item.AdditionalInfo.Data}: StartDate and Number is null. Code can not be saved.");
                    continue;
                }
                // An entry may use a date range or a day number, never both; a start date with
                // Number 5 is removed, with Number 0 it is kept.
                if (!string.IsNullOrEmpty(item.StartDate) && item.Number != null && item.Number > 0)
                {
                    data.Codes.Remove(item);
                    PluginContext.Log.Error($"Toilet code {item.AdditionalInfo.Data}: Incorrect settings. Only one param can be set (StartDate or Number).");
                    continue;
                }
                // Since && binds tighter than ||, this removes entries where exactly one of
                // StartDate and EndDate is set.
                if (!string.IsNullOrEmpty(item.StartDate) && string.IsNullOrEmpty(item.EndDate) || string.IsNullOrEmpty(item.StartDate) && !string.IsNullOrEmpty(item.EndDate))
                {
                    data.Codes.Remove(item);
                    PluginContext.Log.Error($"Toilet code {item.AdditionalInfo.Data}: StartDate or EndDate is null. Code can not be saved.");
                    continue;
                }
                // An unknown month type is rejected only when a positive day number is set;
                // otherwise the entry stays and DayCorrect just never matches it.
                if (!string.IsNullOrEmpty(item.MonthType) && item.Number != null && item.Number > 0 && EnumHelper.GetEnumValue<MonthType>(item.MonthType) == MonthType.Unknown)
                {
                    data.Codes.Remove(item);
                    PluginContext.Log.Error($"Toilet code {item.AdditionalInfo.Data}: Unknow MonthType with name '{item.MonthType}'. Code can not be saved.");
                    continue;
                }
                if (EnumHelper.GetEnumValue<DataType>(item.AdditionalInfo.DataType) == DataType.Unknown)
                {
                    PluginContext.Log.Error($"Toilet code {item.AdditionalInfo.Data}: Unknow {nameof(item.AdditionalInfo.DataType)} with name '{item.AdditionalInfo.DataType}'. Value the chagned to '{DataType.Text}'.");
                    // Removing and re-adding moves the entry to the end of data.Codes, so it is
                    // tried after the other entries in the searches below.
                    data.Codes.Remove(item);
                    item.AdditionalInfo.DataType = DataType.Text.ToString();
                    data.Codes.Add(item);
                }
            }

            var jsonSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.Indented
            };

            // Date-range entries take priority: a day-number entry is used only when no range
            // matches now.
            var codeInfo = data.Codes.FirstOrDefault(DateCorrect);
            if (codeInfo != null)
            {
                PluginContext.Log.Info("Today toilet code info:\n" + JsonConvert.SerializeObject(codeInfo, jsonSettings));
                return codeInfo;
            }

            codeInfo = data.Codes.FirstOrDefault(DayCorrect);
            if (codeInfo != null)
            {
                PluginContext.Log.Info("Today toilet code info:\n" + JsonConvert.SerializeObject(codeInfo, jsonSettings));
                return codeInfo;
            }

            PluginContext.Log.Warn($"Today toilet code not found to the list.");
            return null;
        }

        private static bool DateCorrect(CodeInfo codeInfo)
        {
            var today = DateTime.Now;
            // Entries without both dates belong to the day-number search and never match here.
            if (string.IsNullOrEmpty(codeInfo.StartDate) || string.IsNullOrEmpty(codeInfo.EndDate)) return false;

            // DateTime.Parse uses the current culture and throws on text it cannot read; nothing
            // here catches that.
            var startDate = DateTime.Parse(codeInfo.StartDate);
            var endDate = DateTime.Parse(codeInfo.EndDate);

            var printTimeStart = string.IsNullOrEmpty(codeInfo.PrintTimeStart) ? TimeSpan.Parse("00:00") : TimeSpan.Parse(codeInfo.PrintTimeStart);
            // With the default window of 00:00 to 23:59 the last minute of the day never matches,
            // because the end is exclusive.
            var printTimeEnd = string.IsNullOrEmpty(codeInfo.PrintTimeEnd) ? TimeSpan.Parse("23:59") : TimeSpan.Parse(codeInfo.PrintTimeEnd);

            // Matches when today equals either bound or lies between them, both bounds inclusive
            // and time of day ignored.
            var dateCorrect = startDate.Date == today.Date || endDate.Date == today.Date || (startDate.Date < today.Date && endDate.Date >= today.Date);
            // The start is inclusive and the end exclusive: with PrintTimeStart "08:00" and
            // PrintTimeEnd "20:00", 08:00 matches and 20:00 does not.
            var timeCorrect = today.TimeOfDay < printTimeEnd && today.TimeOfDay >= printTimeStart;

            return dateCorrect && timeCorrect;
        }

        private static bool DayCorrect(CodeInfo codeInfo)
        {
            var today = DateTime.Now;
            // A null Number never equals the day, so such entries never match.
            var dayCorrect = codeInfo.Number == today.Day;
            var currentMonthIsEven = today.Month % 2 == 0;
            var monthType = EnumHelper.GetEnumValue<MonthType>(codeInfo.MonthType);
            if (monthType == MonthType.Unknown) return false;
            // Example: in month 6 an entry marked Even or Any matches on its day number, while one
            // marked Odd does not.
            var monthCorrect = monthType == MonthType.Any || (monthType == MonthType.Even && currentMonthIsEven) ||
                               (monthType == MonthType.Odd && !currentMonthIsEven);

            return dayCorrect && monthCorrect;
        }

    }
}
