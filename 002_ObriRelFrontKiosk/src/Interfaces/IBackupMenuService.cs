/*
 * Exposes only the path of the backup menu folder.
 */
namespace ObriRel.Front.Kiosk.Interfaces;

public interface IBackupMenuService
{
    string BackupMenuFolderPath { get; }
}
