/*
 * Checks the plugin's configuration against server data fetched through ApiClient and against data
 * from the local terminal. It also writes reference lists to the plugin log so the settings can be
 * filled in. Each check is a static bool getter that runs again on every read. Server calls block
 * on the async ApiClient methods. A configuration problem is raised as ConfigSettingsException,
 * reported through AddErrorMessage and turned into false, while any other exception propagates.
 * MeasureUnitCorrect also stores the unit it finds in the shared static MeasureUnit field, so that
 * getter has to succeed before code reads the field.
 */
using SymeVo.RalreRex.Api;
using SymeVo.RalreRex.DTOs;
using SymeVo.RalreRex.Exceptions;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SymeVo.RalreRex.Helpers
{
    internal class PluginSettingsHelper
    {
        public static ICredentials Credentials;
        /// <summary>
        /// Set only by MeasureUnitCorrect on success; if that check fails it keeps its previous
        /// value, which is null until a check has succeeded.
        /// </summary>
        public static MeasureUnit MeasureUnit;

        /// <summary>
        /// Each read fetches every tax category from the server, looks up
        /// Settings.Default.TaxCategory by id and requires that the category is not marked deleted.
        /// </summary>
        public static bool TaxCategoryCorrect
        {
            get
            {
                try
                {
                    // A null response becomes a configuration error, so the caller gets false and
                    // a user-visible message instead of a NullReferenceException further down.
                    List<TaxCategoryDto> taxCategoryDtos =
                        ApiClient.Instance.GetTaxCategory()
                            .ConfigureAwait(false)
                            .GetAwaiter().GetResult()
                        ?? throw new ConfigSettingsException(
                            "Не удалось получить налоговые категории от iikoRMS. Проверьте наличие интернета на точке и доступность сервера iikoRMS и перезагрузите iikoFront.");

                    TaxCategoryDto currentTaxCategoryDto =
                        taxCategoryDtos.FirstOrDefault(c => c.Id.Equals(Settings.Default.TaxCategory))
                        ?? throw new ConfigSettingsException(
                            "Указанная для сохранения букетов налоговая категория не найдена в iikoRMS. Исправьте id налоговой категории в конфигурационном файле плагина и перезагрузите iikoFront.");

                    if (currentTaxCategoryDto.Deleted)
                    {
                        throw new ConfigSettingsException(
                            "Указанная для сохранения букетов налоговая категория удалена в iikoRMS. Исправьте id налоговой категории в конфигурационном файле плагина или восстановите удаленную категорию и перезагрузите iikoFront.");
                    }

                    return true;
                }
                catch (ConfigSettingsException e)
                {
                    // The problem is reported here instead of being thrown, so callers can combine
                    // the checks as plain booleans.
                    PluginContext.Operations.AddErrorMessage(e.Message, "SymeVo.RalreRex");
                    return false;
                }
                catch (Exception)
                {
                    // Network, deserialization and other non-configuration failures are not turned
                    // into false; they reach the caller unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks up Settings.Default.Folder among the product groups the server returns, then
        /// checks that the folder is not deleted and that its visibility filter admits the host
        /// department.
        /// </summary>
        public static bool FolderCreated
        {
            get
            {
                try
                {
                    ProductGroupDto currentProductGroupDto = (
                            ApiClient.Instance.GetProductGroups()
                                .ConfigureAwait(false)
                                .GetAwaiter().GetResult()
                            ?? throw new ConfigSettingsException(
                                "Не удалось получить папки с номенклатурными позициями от iikoRMS. Проверьте наличие интернета на точке и доступность сервера iikoRMS и перезагрузите iikoFront.")
                        ).FirstOrDefault(c => c.Id.Equals(Settings.Default.Folder));

                    // If the server list lacks the folder but the terminal knows a group with that
                    // id, the folder is accepted; the deleted and visibility checks are skipped on
                    // this path.
                    if (currentProductGroupDto == null)
                    {
                        if (PluginContext.Operations.TryGetProductGroupById(Settings.Default.Folder) == null)
                        {
                            throw new ConfigSettingsException(
                                "Указанная для сохранения букетов папка не найдена в iikoRMS. Исправьте id папки в конфигурационном файле плагина или создайте новую папку и укажите ее id и перезагрузите iikoFront.");
                        }

                        return true;
                    }

                    if (currentProductGroupDto.Deleted)
                    {
                        throw new ConfigSettingsException(
                            "Указанная для сохранения букетов папка удалена в iikoRMS. Исправьте id папки в конфигурационном файле плагина или создайте новую папку и укажите ее id и перезагрузите iikoFront.");
                    }

                    if (currentProductGroupDto.VisibilityFilter != null)
                    {
                        // When the host department is listed in an including filter, the folder
                        // passes.
                        bool isDepartmentExist = currentProductGroupDto.VisibilityFilter.Departments.Any(depId =>
                            PluginContext.Operations.GetHostRestaurant().DepartmentId.Equals(depId));
                        // With an including filter that lists the department, this block is
                        // skipped and the folder passes directly.
                        if (!isDepartmentExist || currentProductGroupDto.VisibilityFilter.Excluding)
                        {
                            // This repeats the same test as above. The folder is rejected when an
                            // including filter does not list the department, or when an excluding
                            // filter lists it.
                            bool isOrganizationExcluding = currentProductGroupDto.VisibilityFilter.Departments.Any(
                                depId => PluginContext.Operations.GetHostRestaurant().DepartmentId.Equals(depId));
                            // Traced: Excluding=false and department not listed gives a throw;
                            // Excluding=true and listed gives a throw; Excluding=true and not
                            // listed passes.
                            if (!currentProductGroupDto.VisibilityFilter.Excluding && !isOrganizationExcluding ||
                                currentProductGroupDto.VisibilityFilter.Excluding && isOrganizationExcluding)
                            {
                                throw new ConfigSettingsException(
                                    "Указанная для сохранения букетов папка недоступна для вашей организации. Сделайте папку доступной для вашей организации, либо укажите id доступной папки в конфигурационном файле и перезагрузите iikoFront.");
                            }
                        }
                    }

                    return true;
                }
                catch (ConfigSettingsException e)
                {
                    PluginContext.Operations.AddErrorMessage(e.Message, "SymeVo.RalreRex");
                    return false;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public static bool DefaultNameCorrect
        {
            get
            {
                try
                {
                    // Only null or empty is rejected; a name made of spaces passes.
                    if (string.IsNullOrEmpty(Settings.Default.DefaultName))
                    {
                        throw new ConfigSettingsException(
                            "Не указано название позиции по умолчанию в конфигурационном файле плагина. Исправьте название позиции по умолчанию в конфигурационном файле плагина и перезагрузите iikoFront.");
                    }

                    return true;
                }
                catch (ConfigSettingsException e)
                {
                    PluginContext.Operations.AddErrorMessage(e.Message, "SymeVo.RalreRex");
                    return false;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public static bool PingSuccess
        {
            get
            {
                try
                {
                    // A false result is reported as a connection or credentials problem; an
                    // exception thrown by Ping itself is not a ConfigSettingsException and
                    // propagates.
                    bool pingSuccess = ApiClient.Instance.Ping(true).ConfigureAwait(false).GetAwaiter().GetResult();

                    if (!pingSuccess)
                    {
                        throw new ConfigSettingsException(
                            "Не удалось установить связь с сервером. Проверьте URL адреса сервера, логин и пароль в конфигурационном файле плагина. Исправьте ошибочные данные и попробуйте еще раз.");
                    }

                    // Always true at this point, because false was turned into an exception above.
                    return pingSuccess;
                }
                catch (ConfigSettingsException e)
                {
                    PluginContext.Operations.AddErrorMessage(e.Message, "SymeVo.RalreRex");
                    return false;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public static bool MeasureUnitCorrect
        {
            get
            {
                try
                {
                    // A null response is treated as an empty list, so both cases produce the same
                    // "no units" error.
                    List<MeasureUnit> measureUnits = ApiClient.Instance.GetMeasureUnits().ConfigureAwait(false)
                        .GetAwaiter().GetResult() ?? new List<MeasureUnit>();

                    if (!measureUnits.Any())
                    {
                        throw new ConfigSettingsException(
                            "Не удалось получить доступные единицы измерения от сервера. Обратитесь в техническую поддержку.");
                    }

                    // The match is an exact, case-sensitive ordinal comparison on the name, so a
                    // unit spelled with different case or with spaces is not found.
                    MeasureUnit = measureUnits.FirstOrDefault(i => i.Name.Equals("шт"))
                                  ?? throw new ConfigSettingsException(
                                      "Базовая единица измерения 'шт' не найдена в списке доступных. Проверьте наличие базовой единицы измерения в iikoRMS и попробуйте еще раз.");
                    return true;
                }
                catch (ConfigSettingsException e)
                {
                    PluginContext.Operations.AddErrorMessage(e.Message, "SymeVo.RalreRex");
                    return false;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public static bool PlaceTypeCorrect
        {
            get
            {
                try
                {
                    // Place types come from the local terminal, not from the server; a null result
                    // counts as empty.
                    IReadOnlyList<ICookingPlaceType> cookingPlaceTypes =
                        PluginContext.Operations.GetCookingPlaceTypes() ?? Array.Empty<ICookingPlaceType>();

                    if (!cookingPlaceTypes.Any())
                    {
                        throw new ConfigSettingsException(
                            "Не удалось получить доустпные типы мест приготовления (ТМП). Проверьте, что в iikoRMS ТМП созданы и указаны для данной терминальной группы.");
                    }

                    // The configured place type is matched by exact name with an ordinal
                    // comparison.
                    if (cookingPlaceTypes.FirstOrDefault(i => i.Name.Equals(Settings.Default.PlaceType)) == null)
                    {
                        throw new ConfigSettingsException(
                            "Указанный тип места приготовления (ТМП) не найден в iikoRMS. Исправьте название ТМП в конфигурационном файле плагина или создайте новый ТМП и укажите его название в конфигурационном файле плагина.");
                    }

                    return true;
                }
                catch (ConfigSettingsException e)
                {
                    PluginContext.Operations.AddErrorMessage(e.Message, "SymeVo.RalreRex");
                    return false;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public static bool UpdateTimeProductsCorrect
        {
            get
            {
                try
                {
                    // The minimum is 2 minutes: a value of 1 produces an error that contains 1 and
                    // returns false, while 2 passes.
                    if (Settings.Default.UpdateProductsTimeInMinutes < 2)
                    {
                        throw new ConfigSettingsException(
                            string.Format(
                                "Указанный интервал обновления продуктов ({0} минуты) меньше минимально допустимого (2 минуты). Укажите корректный интервал в конфигурационном файле плагина и перезагрузите iikoFront.",
                                Settings.Default.UpdateProductsTimeInMinutes));
                    }

                    return true;
                }
                catch (ConfigSettingsException e)
                {
                    PluginContext.Operations.AddErrorMessage(e.Message, "SymeVo.RalreRex");
                    return false;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Logs the id and name of every named product group that has no parent, which gives the
        /// root folders to choose from for the Folder setting.
        /// </summary>
        internal static void PrintParentsGroups()
        {
            try
            {
                IReadOnlyList<IProductGroup> productGroups = PluginContext.Operations.GetProductGroups();
                if (productGroups == null)
                {
                    productGroups = Array.Empty<IProductGroup>();
                }

                var data = string.Empty;

                foreach (IProductGroup pg in productGroups.Where(x => !string.IsNullOrEmpty(x.Name)) ??
                                             Array.Empty<IProductGroup>())
                {
                    // A group with a parent is nested, so it is left out of the list.
                    if (pg.TryGetParent() != null)
                    {
                        continue;
                    }

                    data += $"Id:{pg.Id}, Name: '{pg.Name}'\n";
                }

                // If there are no named root groups, PrintSettingsException is thrown, and the
                // catch below passes it on to the caller.
                if (string.IsNullOrEmpty(data))
                {
                    throw new PrintSettingsException("Error search parent groups. Data not found.");
                }

                // Remove drops the trailing newline, so "Id:1, Name: 'A'\n" is logged as "Id:1,
                // Name: 'A'"; data is non-empty here, so Length - 1 is valid.
                PluginContext.Log.Info($"==================== Parents Groups ====================\n{data.Remove(data.Length - 1)}");
                PluginContext.Log.Info($"========================================================");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Logs the name of every named cooking place type on the terminal; these are the values
        /// PlaceTypeCorrect compares with Settings.Default.PlaceType.
        /// </summary>
        internal static void PrintPlaceTypes()
        {
            try
            {
                IReadOnlyList<ICookingPlaceType> placeTypes = PluginContext.Operations.GetCookingPlaceTypes();
                if (placeTypes == null)
                {
                    placeTypes = Array.Empty<ICookingPlaceType>();
                }

                var data = string.Empty;

                foreach (ICookingPlaceType pt in placeTypes.Where(x => !string.IsNullOrEmpty(x.Name)) ??
                                                 Array.Empty<ICookingPlaceType>())
                {
                    data += $"Name: '{pt.Name}'\n";
                }

                if (string.IsNullOrEmpty(data))
                {
                    throw new PrintSettingsException("Error search place types. Data not found.");
                }

                PluginContext.Log.Info($"==================== Place types ====================\n{data.Remove(data.Length - 1)}");
                PluginContext.Log.Info($"========================================================");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the other print methods, this one reads from the server, blocking on ApiClient,
        /// and it is not part of PrintAllDataForSetting.
        /// </summary>
        internal static void PrintMeasureUnits()
        {
            try
            {
                // A null response becomes an empty list, which then leads to the "Data not found"
                // exception below.
                List<MeasureUnit> measureUnits = ApiClient.Instance.GetMeasureUnits().ConfigureAwait(false)
                    .GetAwaiter().GetResult();
                if (measureUnits == null)
                {
                    measureUnits = new List<MeasureUnit>();
                }

                var data = string.Empty;

                foreach (MeasureUnit mu in measureUnits.Where(x => !string.IsNullOrEmpty(x.Name)) ??
                                           Array.Empty<MeasureUnit>())
                {
                    data += $"Name: '{mu.Name}'\n";
                }

                if (string.IsNullOrEmpty(data))
                {
                    throw new PrintSettingsException("Error search measure units. Data not found.");
                }

                PluginContext.Log.Info($"==================== Measure Units ====================\n{data.Remove(data.Length - 1)}");
                PluginContext.Log.Info($"=======================================================");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads tax categories from the local terminal and logs each name with its id;
        /// TaxCategoryCorrect checks that id against the server's list.
        /// </summary>
        internal static void PrintTaxCategory()
        {
            try
            {
                IReadOnlyList<ITaxCategory> taxCategories = PluginContext.Operations.GetTaxCategories();
                if (taxCategories == null)
                {
                    taxCategories = Array.Empty<ITaxCategory>();
                }

                var data = string.Empty;

                foreach (ITaxCategory tc in taxCategories.Where(x => !string.IsNullOrEmpty(x.Name)) ??
                                            Array.Empty<ITaxCategory>())
                {
                    data += $"Name: '{tc.Name}'. ID: {tc.Id}\n";
                }

                if (string.IsNullOrEmpty(data))
                {
                    throw new PrintSettingsException("Error search tax categories. Data not found.");
                }

                PluginContext.Log.Info($"==================== Tax categories ====================\n{data.Remove(data.Length - 1)}");
                PluginContext.Log.Info($"========================================================");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The lists are logged in the order groups, place types, tax categories, and an exception
        /// stops the sequence. For example, with no named place types, nothing about tax categories
        /// is logged.
        /// </summary>
        internal static void PrintAllDataForSetting()
        {
            PrintParentsGroups();
            PrintPlaceTypes();
            PrintTaxCategory();
        }

        /// <summary>
        /// The view manager and the printer in the tuple are ignored; the output goes only to the
        /// log.
        /// </summary>
        internal static void PrintAllDataForSetting((IViewManager viewManager, IReceiptPrinter printer) _)
        {
            PrintAllDataForSetting();
        }
    }
}
