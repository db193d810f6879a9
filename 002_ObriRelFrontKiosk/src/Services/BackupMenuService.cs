/*
 * Periodically snapshots the current menu files. On each timer tick, files in the data storage
 * directory whose path contains "lanviLorMenu_" and not "original" are copied into a per-day
 * subfolder of "Menu Backups". Day folders created more than seven days ago are then deleted. The
 * folder names use the same dd-MM-yyyy form that the restore flow parses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObriRel.Front.Kiosk.Interfaces;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Services
{
	public class BackupMenuService : AbstarctTimedService, IBackupMenuService
	{
		private readonly IFileManagementService _fileManagementService;

		public string BackupMenuFolderPath => _backupPath;

		/// <summary>
		/// Both paths are read from PluginContext when the instance is built, so the integration
		/// must be available before construction.
		/// </summary>
		private readonly string _menuPath = PluginContext.Integration.GetDataStorageDirectoryPath();
		private readonly string _backupPath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Menu Backups");

		public BackupMenuService(TimeSpan period, IFileManagementService fileManagementService)
			: base(period)
		{
			_fileManagementService = fileManagementService;
		}

		/// <summary>
		/// The timer cannot await an async void callback, so a run that outlasts the period may
		/// overlap the next one. Every exception is caught here because none would reach a caller.
		/// </summary>
		protected override async void TimerCallback()
		{
			try
			{
				// Only menu files containing "lanviLorMenu_" are taken, skipping any path containing
				// "original".
				var menuPathFiles = Directory.GetFiles(_menuPath)
					.Where(f => !f.Contains("original") && f.Contains(@"lanviLorMenu_"));

				await CopyFilesToTempDirectoryAsync(menuPathFiles);
				if (Directory.Exists(_backupPath))
				{
					DeleteOldPath(Directory.GetDirectories(_backupPath));
				}
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"An error has occurred in GenerateAndDeketeBackupMenu", ex);
			}
		}

		private async Task CopyFilesToTempDirectoryAsync(IEnumerable<string> filesFullNames)
		{
			// Uses local time, so the folder is named after the local calendar day of the run.
			string currenMenuBackupPath = Path.Combine(_backupPath, DateTime.Now.ToString("dd-MM-yyyy"));
			if (!Directory.Exists(currenMenuBackupPath))
			{
				Directory.CreateDirectory(currenMenuBackupPath);
			}

			foreach (var fileFullName in filesFullNames)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileFullName);
				string extension = Path.GetExtension(fileFullName);

				// The time suffix keeps several runs in one day apart, e.g. lanviLorMenu_x.json
				// becomes lanviLorMenu_x_14-30-00.json.
				string time = DateTime.Now.ToString("_HH-mm-ss");
				string newFileName = fileNameWithoutExtension + time + extension;


				string combinedPath = Path.Combine(currenMenuBackupPath, newFileName);

				await _fileManagementService.TryCopyFileWithRetriesAsync(fileFullName, combinedPath);
			}
		}

		private void DeleteOldPath(IEnumerable<string> pathsFullNames)
		{
			try
			{
				foreach (var pathFullName in pathsFullNames)
				{
					var directoryInfo = new DirectoryInfo(pathFullName);

					// Age is measured from the folder's creation time in UTC, not from its name.
					if (directoryInfo.CreationTimeUtc < DateTime.UtcNow.AddDays(-7))
					{
						TryDeletePath(pathFullName);
					}
				}
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"An error has occurred while trying to backup menu", ex);
			}
		}

		private bool TryDeletePath(string pathFullNames)
		{
			try
			{
				Directory.Delete(pathFullNames, true);
				return true;
			}
			catch (Exception ex)
			{
				PluginContext.Log.Error($"Failed to delete path '{pathFullNames}': {ex.Message}");
				return false;
			}
		}
	}
}
