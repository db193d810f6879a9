namespace ObriRel.Front.Kiosk.Interfaces;

public interface IFileManagementService
{
    /// <summary>
    /// Удаляет файлы в заданной директории, имена которых есть в переданном массиве
    /// </summary>
    /// <param name="directoryPath">Путь к папке с файлами</param>
    /// <param name="fileNames">Массив имён файлов для удаления</param>
    /// <param name="searchSubDirectories">Поиск файлов в подпапках (необязательный параметр, по умолчанию установлен в <code>TRUE</code>)</param>
    public void DeleteFilesByNames(string directoryPath, string[] fileNames, bool searchSubDirectories = true);
    
    /// <summary>
    /// Получает список всех файлов по заданной директории, имена которых есть в переданном массиве
    /// </summary>
    /// <param name="directoryPath">Путь к папке с файлами</param>
    /// <param name="fileNames">Массив имён файлов для поиска в папке и подпапках</param>
    /// <param name="searchSubDirectories">Поиск файлов в подпапках (необязательный параметр, по умолчанию установлен в <code>TRUE</code>)</param>
    public List<string> FindFilesByNames(string directoryPath, string[] fileNames, bool searchSubDirectories = true);
    
    /// <summary>
    /// Wildcard pattern for folder names. The default "*" matches every folder.
    /// </summary>
    public List<string> GetFoldersByDirectory(string directoryPath, string searchPattern = "*");

    /// <summary>
    /// Unlike CopyFileToAnotherDirectoryAsync, this takes no overwrite or createDirectory options.
    /// </summary>
    public Task<bool> TryCopyFileWithRetriesAsync(string sourcePath, string destinationPath);

    /// <summary>
    /// Копирует файл в новое место.
    /// </summary>
    /// <param name="sourceFilePath">Путь к исходному файлу.</param>
    /// <param name="destinationPath">Путь для копирования.</param>
    /// <param name="overwrite">Перезаписывать ли файл, если он уже существует. Значение по умолчанию: true.</param>
    /// <param name="createDirectory">Создавать ли директорию, если она не существует. Значение по умолчанию: true.</param>
    /// <returns>true, если файл успешно скопирован; иначе false.</returns>
    public Task<bool> CopyFileToAnotherDirectoryAsync(
        string sourceFilePath,
        string destinationPath,
        bool overwrite = true,
        bool createDirectory = true);
}
