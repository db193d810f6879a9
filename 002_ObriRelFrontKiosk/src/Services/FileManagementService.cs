/*
 * Wraps folder listing, file search, deletion and copying behind IFileManagementService, and most
 * failures come back as log entries with empty or false results rather than as exceptions.
 * DeleteFilesByNames gets its targets from FindFilesByNames, which matches names without their
 * extension and ignores case, then skips any file that IsFileLocked reports as held open.
 * CopyFileToAnotherDirectoryAsync turns the destination into a full file path and can create its
 * folder before handing off to TryCopyFileWithRetriesAsync, which retries I/O failures with
 * growing delays. The injected log is the only shared state.
 */
using ObriRel.Front.Kiosk.Interfaces;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

#nullable enable

namespace ObriRel.Front.Kiosk.Services
{
    public class FileManagementService : IFileManagementService
    {
        private readonly ILog _log;

        public FileManagementService(ILog log)
        {
            // A null log is rejected here, so every later method can log without checking.
            _log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Lists full paths of the immediate subfolders whose names match searchPattern. A missing
        /// folder, denied access or a folder removed between the check and the listing all give an
        /// empty list.
        /// </summary>
        public List<string> GetFoldersByDirectory(string directoryPath, string searchPattern)
        {

            try
            {
                if (Directory.Exists(directoryPath))
                    return Directory.GetDirectories(directoryPath, searchPattern).ToList();
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.Error($"Access denied to directory {directoryPath}: {ex.Message}", ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                _log.Error($"Directory not found {directoryPath}: {ex.Message}", ex);
            }

            // A new empty list is returned, so callers can add to the result.
            return Enumerable.Empty<string>().ToList();
        }

        /// <summary>
        /// A name such as "config" deletes config.json and config.xml alike, and with
        /// searchSubDirectories it also deletes matches in every nested folder.
        /// </summary>
        public void DeleteFilesByNames(string directoryPath, string[] fileNames, bool searchSubDirectories = true)
        {
            if (!Directory.Exists(directoryPath))
            {
                _log.Warn($"Directory does not exist: {directoryPath}");
                return;
            }

            _log.Info($"Starting search and deletion of files [{string.Join(", ", fileNames)}] in directory: {directoryPath}");

            var deletedCount = 0;

            try
            {
                // Search failures are already logged inside FindFilesByNames, which then returns
                // an empty list, so nothing is deleted.
                var filesToDelete = FindFilesByNames(directoryPath, fileNames, searchSubDirectories);

                foreach (var filePath in filesToDelete)
                {
                    // Each file has its own try, so one failed deletion does not stop the rest.
                    try
                    {
                        _log.Info($"Found file for deletion: {filePath}");

                        // The lock test opens and closes the file before the delete. A file that
                        // gets locked after the test makes File.Delete throw, and the IOException
                        // handler below logs it.
                        if (IsFileLocked(filePath))
                        {
                            _log.Warn($"File is locked and cannot be deleted: {filePath}");
                            continue;
                        }

                        File.Delete(filePath);
                        deletedCount++;
                        _log.Info($"File successfully deleted: {filePath}");
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        _log.Error($"Insufficient permissions to delete file {filePath}: {ex.Message}", ex);
                    }
                    catch (IOException ex)
                    {
                        _log.Error($"IO error while deleting file {filePath}: {ex.Message}", ex);
                    }
                    catch (Exception ex)
                    {
                        _log.Error($"Unexpected error while deleting file {filePath}: {ex.Message}", ex);
                    }
                }

                // The count leaves out locked files and files that failed to delete.
                _log.Info($"Deletion operation completed. Files deleted: {deletedCount}");
            }
            catch (Exception ex)
            {
                _log.Error($"Unexpected error while processing directory {directoryPath}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Case is ignored, and only the part before the last dot is compared: "a.b.txt" is matched
        /// as "a.b". Any exception leaves the list empty, because GetFiles either returns every
        /// path or throws before the loop starts.
        /// </summary>
        public List<string> FindFilesByNames(string directoryPath, string[] fileNames, bool searchSubDirectories = true)
        {
            var foundFiles = new List<string>();

            if (!Directory.Exists(directoryPath))
                return foundFiles;

            try
            {
                var searchOption = searchSubDirectories ?
                    SearchOption.AllDirectories :
                    SearchOption.TopDirectoryOnly;

                // With AllDirectories, one unreadable subfolder makes this whole call throw
                // UnauthorizedAccessException, so nothing at all is found.
                var allFiles = Directory.GetFiles(directoryPath, "*", searchOption);

                foreach (var file in allFiles)
                {
                    var fileName = Path.GetFileNameWithoutExtension(file);

                    if (fileNames.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                    {
                        foundFiles.Add(file);
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                _log.Error($"Insufficient permissions to access directory {directoryPath}: {ex.Message}", ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                _log.Error($"Directory not found {directoryPath}: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                _log.Error($"Error while searching files in directory {directoryPath}: {ex.Message}", ex);
            }

            return foundFiles;
        }

        public async Task<bool> CopyFileToAnotherDirectoryAsync(string sourceFilePath, string destinationPath, bool overwrite = true, bool createDirectory = true)
        {
            try
            {
                if (!File.Exists(sourceFilePath))
                {
                    _log.Error($"Source file does not exist: '{sourceFilePath}'");
                    return false;
                }

                string finalDestinationPath;

                // The destination is taken as a folder when it already exists as one, or when it
                // has no extension and no file of that name exists. For a source report.txt,
                // "Backup" becomes "Backup\report.txt", while "Backup\copy.txt" is used as given.
                if (Directory.Exists(destinationPath) || (!Path.HasExtension(destinationPath) && !File.Exists(destinationPath)))
                {
                    var fileName = Path.GetFileName(sourceFilePath);
                    finalDestinationPath = Path.Combine(destinationPath, fileName);
                }
                else
                {
                    finalDestinationPath = destinationPath;
                }

                // Without this step a missing folder makes File.Create throw
                // DirectoryNotFoundException, an IOException, so the copy is retried five times
                // before it returns false.
                if (createDirectory)
                {
                    var directory = Path.GetDirectoryName(finalDestinationPath);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                }

                // When overwrite is true, an existing destination is truncated by File.Create and
                // then rewritten.
                if (!overwrite && File.Exists(finalDestinationPath))
                {
                    _log.Warn($"Destination file already exists and overwrite is disabled: '{finalDestinationPath}'");
                    return false;
                }

                return await TryCopyFileWithRetriesAsync(sourceFilePath, finalDestinationPath);
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to copy file from '{sourceFilePath}' to '{destinationPath}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Makes up to five attempts. An IOException on attempts 1 to 4 waits 500, 1000, 1500 and
        /// then 2000 ms before the next try. Any other exception, or an IOException on attempt 5,
        /// logs the error and returns false.
        /// </summary>
        public async Task<bool> TryCopyFileWithRetriesAsync(string sourcePath, string destinationPath)
        {
            const int maxRetries = 5;
            var attempt = 1;

            while (attempt <= maxRetries)
            {
                try
                {
                    // FileShare.ReadWrite lets the source be read while another process still has
                    // it open for writing. The destination is recreated empty on each attempt.
                    using (var sourceStream = File.Open(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var destStream = File.Create(destinationPath))
                    {
                        await sourceStream.CopyToAsync(destStream);
                    }
                    return true;
                }
                catch (IOException ex) when (attempt < maxRetries)
                {
                    _log.Warn($"Attempt {attempt} to copy '{Path.GetFileName(sourcePath)}' failed: {ex.Message}. Retrying...");
                    await Task.Delay(500 * attempt);
                }
                catch (Exception ex)
                {
                    _log.Error($"Failed to copy '{Path.GetFileName(sourcePath)}' after {attempt} attempts. Error: {ex.Message}");
                    return false;
                }
                attempt++;
            }

            return false;
        }

        /// <summary>
        /// Tries an exclusive read open. Any IOException, including a file that has vanished, and
        /// any access denial count as locked.
        /// </summary>
        private bool IsFileLocked(string filePath)
        {
            try
            {
                using FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }
    }
}
