/*
 * Lets a kiosk operator restore a saved menu through a chain of chooser popups that goes from menu
 * schema to dated backup folder to JSON file. The chosen file is copied into the plugin data
 * storage as menuSchema.json or menuSchemaAdditional.json. The backup folder location comes from
 * IBackupMenuService, and file work goes through IFileManagementService. A separate button deletes
 * both schema files to stop using the backup, and it is added only while a main schema file is
 * reported present. Failures inside either callback are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Properties;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace ObriRel.Front.Kiosk.Services
{
    public class BackupMenuButtonService : IBackupMenuButtonService
    {
        private readonly ILog _logger;
        private readonly IFileManagementService _fileManagementService;
        private readonly IBackupMenuService _backupMenuService;

        private const string MainMenuSchemaName = "menuSchema";
        private const string AdditionalMenuSchemaName = "menuSchemaAdditional";

        /// <summary>
        /// Delegates to DebugHelper.ExistsFile with the main schema name only, so the additional
        /// schema file has no effect on this value.
        /// </summary>
        public bool IsBackupMenuUsing => DebugHelper.ExistsFile(MainMenuSchemaName);

        public BackupMenuButtonService(
            ILog logger,
            IFileManagementService fileManagementService,
            IBackupMenuService backupMenuService)
        {
            _logger = logger;
            _fileManagementService = fileManagementService;
            _backupMenuService = backupMenuService;
        }

        /// <summary>
        /// Dictionary.Add throws if the button title is already a key, so calling this twice on the
        /// same dictionary while a backup is in use raises an exception.
        /// </summary>
        public void UpdateDeleteBackupButtonState(Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> pluginButtonsActionNamesByCallbacks)
        {
            if (IsBackupMenuUsing)
            {
                pluginButtonsActionNamesByCallbacks.Add(Resources.DisableWorkWithMenuBackupButton, OnDeleteBackupMenuCallback);
            }
        }

        public void OnSelectBackupMenuCallback((IViewManager, IReceiptPrinter) obj)
        {
            try
            {
                string backupPath = _backupMenuService.BackupMenuFolderPath;
                // Fails fast when the backup root is missing or has no subfolders, before any
                // chooser is shown.
                if (!Directory.Exists(backupPath) || !Directory.GetDirectories(backupPath).Any())
                {
                    obj.Item1.ShowErrorPopup(Resources.MenuBackupFolderNotExist);
                    return;
                }

                var menuSchemaNames = new List<string>
                {
                    Resources.MainMenuButtonTitle
                };

                // The additional menu is offered only when its name setting is non-empty;
                // otherwise the first chooser has a single entry.
                if (!string.IsNullOrEmpty(FenvoDexPlugin.GlobalSettings.Get(s => s.LanviLorAdditionalMenuName)))
                {
                    menuSchemaNames.Add(Resources.AddtionalMenuButtonTitle);
                }

                int selectedMenuNameIndex;
                List<string> backupFilesNames = null;
                int selectedFileIndex = -1;

                // Cancelling the menu chooser exits. Cancelling the date chooser returns to the
                // menu chooser. A date folder with no JSON files, or a cancelled file chooser,
                // returns to the date chooser.
                while (true)
                {
                    selectedMenuNameIndex = obj.Item1.ShowChooserPopup(Resources.SelectBackupMenuButtonTitle, menuSchemaNames, -1, ButtonWidth.Third);
                    if (selectedMenuNameIndex < 0)
                    {
                        return;
                    }

                    // Folder names are parsed as dd-MM-yyyy to sort them newest first. A name that
                    // the pattern lets through but that is not a valid date makes ParseExact
                    // throw, which ends the whole flow in the catch below.
                    var backupFolders = _fileManagementService.GetFoldersByDirectory(backupPath, "??-??-????")
                        .OrderByDescending(path => DateTime.ParseExact(new DirectoryInfo(path).Name, "dd-MM-yyyy", CultureInfo.InvariantCulture))
                        .ToList();
                    if (backupFolders.Count == 0)
                    {
                        obj.Item1.ShowErrorPopup(Resources.BackupFolderNotExistAnySubFoldersError);
                        return;
                    }

                    while (true)
                    {
                        int selectedFolderIndex = obj.Item1.ShowChooserPopup(Resources.SelectDateChoserPopupTitle, backupFolders.Select(path => new DirectoryInfo(path).Name).ToList(), -1, ButtonWidth.Third);
                        if (selectedFolderIndex < 0)
                        {
                            break;
                        }

                        backupFilesNames = Directory.GetFiles(backupFolders[selectedFolderIndex], "*.json").ToList();
                        if (backupFilesNames.Count == 0)
                        {
                            obj.Item1.ShowErrorPopup(Resources.BackupMenuFolderDoesntContainsFiles);
                            continue;
                        }

                        selectedFileIndex = obj.Item1.ShowChooserPopup(Resources.BackupFilesChooserPopupTitle, backupFilesNames.Select(path => new FileInfo(path).Name).ToList(), -1, ButtonWidth.Full);
                        if (selectedFileIndex >= 0)
                        {
                            break;
                        }
                    }

                    if (selectedFileIndex >= 0)
                    {
                        break;
                    }
                }

                // The loops end only with a non-negative file index from the same pass that filled
                // backupFilesNames, so this index is in range.
                string fileToImportFullName = backupFilesNames[selectedFileIndex];
                
                // Any title other than the main one maps to the additional schema.
                string schemaName = string.Equals(menuSchemaNames[selectedMenuNameIndex], Resources.MainMenuButtonTitle)
                    ? MainMenuSchemaName
                    : AdditionalMenuSchemaName;
                
                // Result blocks the caller until the copy task finishes. When the task yields
                // false, no popup or log entry is produced.
                if (_fileManagementService.TryCopyFileWithRetriesAsync(
                            fileToImportFullName,
                            Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), schemaName + ".json")).Result)
                {
                    _logger.Info($"Backup menu file {fileToImportFullName} successfully copied to {Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), schemaName + ".json")}");
                    obj.Item1.ShowOkPopup(
                        Resources.MainButton,
                        string.Format(Resources.BackupMenuSuccessfullCopy, new FileInfo(fileToImportFullName).Name));
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Got exception in OnSelectBackupMenuCallback", ex);
            }
        }

        private void OnDeleteBackupMenuCallback((IViewManager, IReceiptPrinter) obj)
        {
            try
            {
                // Both schema names are passed so the main and additional backups are dropped
                // together; the success popup shows only if this call does not throw.
                _fileManagementService.DeleteFilesByNames(
                    PluginContext.Integration.GetDataStorageDirectoryPath(),
                    [MainMenuSchemaName, AdditionalMenuSchemaName],
                    true);
                obj.Item1.ShowOkPopup(Resources.MainButton, Resources.DisableBackupMenuSuccessfullMessage);
            }
            catch (Exception ex)
            {
                _logger.Error($"Got exception in OnDeleteBackupMenuCallback", ex);
            }
        }
    }
}
