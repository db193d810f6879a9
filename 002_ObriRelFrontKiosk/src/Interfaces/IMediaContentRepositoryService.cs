namespace ObriRel.Front.Kiosk.Interfaces;

public interface IMediaContentRepositoryService
{
    /// <param name="mediaUrl">Смотреть в <see cref="MediaContentRepositoryService.DownloadExternalMedia"/></param>
    Guid? DownloadExternalMedia(string? mediaUrl);

    /// <param name="mediaId">Смотреть в <see cref="MediaContentRepositoryService.GetMediaById"/>.<code>mediaId</code></param>
    /// <param name="isRestRequest">Смотреть в <see cref="MediaContentRepositoryService.GetMediaById"/>.<code>isRestRequest</code></param>
    string GetMediaById(Guid mediaId, bool isRestRequest = false);
    
    bool IsVideo(string url);
    
    bool IsImage(string url);
    
    void DeleteOldMedia();
}
