/*
 * Downloads alert and SSA media so the UI can open it, and copies alert attachments to a file the
 * user chooses while tracking each attachment's progress. The open paths take a cancellable token
 * and hand the file path and media type to a caller-supplied presenter. The download path marks an
 * entry in the static status table, fetches the attachment and copies it through the file manager.
 * It then routes the copy result to status updates, dialogs and UI refreshes. The UI callbacks and
 * the source path stay in fields, so later copy callbacks and directory selection reuse whatever
 * the latest download click stored.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using Plugin.Connectivity;
using Res;
using MediaInfo = GarvaRel.Shared.Media.MediaInfo;

namespace GarvaRel.Shared.ViewModel
{
    public class PresentMediaViewModel : ViewModel
    {
        /// <summary>
        /// Shared by both open methods; CancelDownloadMedia cancels it and swaps in a fresh source
        /// so later opens are not born cancelled. The attachment download path never receives it.
        /// </summary>
        private CancellationTokenSource token;
        /// <summary>
        /// Static, so every instance reads and writes the same media-id-to-status table until Clear
        /// empties it; IsDownloadCompleted scans it for any entry still in progress.
        /// </summary>
        public static Dictionary<string, MediaInfo.MediaStatus> downloadableMediaDictionary = new Dictionary<string, MediaInfo.MediaStatus>();
        /// <summary>
        /// Overwritten by each OnDownloadButtonClick, so status refreshes go to the most recent
        /// caller's UI; each invocation receives the current IsDownloadCompleted result.
        /// </summary>
        private Action<bool> UpdateUIAction;
        private Action InitializeDownloading;

        public PresentMediaViewModel()
        {
            token = new CancellationTokenSource();
        }

        public void Clear()
        {
            downloadableMediaDictionary.Clear();
        }

        #region PresentMedia
        /// <summary>
        /// Open the Media
        /// Get the File and send it the PresentMedia 
        /// </summary>
        public async void OpenMediaFromSsa(string mediaId, Action<string, MediaType> PresentMedia)
        {
            // The busy indicator is disposed when the block exits, whether the fetch succeeds, is
            // cancelled or fails.
            using (await CreateBusyIndicator())
            {
                try
                {
                    var ssaMedia = await OrganizationConnection.Instance.MediaProvider.GetMediaAsync(mediaId, token.Token);
                    PresentMedia(ssaMedia.FullFileName, ssaMedia.MimeType.ToMediaType());
                }
                catch (OperationCanceledException)
                {
                    // A cancel from CancelDownloadMedia only logs; no error is shown and nothing
                    // is presented.
                    Logger.Verbose("Media Downloading from ssa of media cancelled");
                }
                catch (Exception ex)
                {
                    Logger.Warn("Error in downloading media in ssa objects " + ex);
                    await ErrorHandler.HandleAsync(Error.NotFound);
                }
            }
        }
        #endregion
        #region Present Alert Media
        /// <summary>
        /// Open the Media
        /// Get the File and send it the PresentMedia 
        /// </summary>
        public async void OpenMediaFromAlert(string remoteId, string mediaId, AlertAttachmentFileDownloader.AlertAttachmentFileType attachmentType, Action<string, MediaType> PresentMedia)
        {
            using (await CreateBusyIndicator())
            {
                try
                {
                    AlertAttachmentFile alertAttachmentMedia = null;
                    // Only main and thumbnail types fetch anything; any other type logs an error
                    // and leaves the result null, so the presenter is never called.
                    if (attachmentType == AlertAttachmentFileDownloader.AlertAttachmentFileType.MainMedia)
                    {
                        alertAttachmentMedia = await OrganizationConnection.Instance.MediaProvider.GetAlertMainMediaAsync(remoteId, mediaId, token.Token);
                    }
                    else if (attachmentType == AlertAttachmentFileDownloader.AlertAttachmentFileType.ThumbnailMedia)
                    {
                        alertAttachmentMedia = await OrganizationConnection.Instance.MediaProvider.GetAlertThumbnailMediaAsync(remoteId, mediaId, token.Token);
                    }
                    else
                    {
                        Logger.Error("File type of the Media file is not MainMedia or ThumbnailMedia");
                    }

                    if (alertAttachmentMedia != null)
                    {
                        // The path and mime type always come from the Main* fields of whatever was
                        // fetched, thumbnail requests included, with the file name passed to help
                        // resolve the media type.
                        PresentMedia(alertAttachmentMedia.MainMediaFullFileName, alertAttachmentMedia.MainMimeType.ToMediaType(alertAttachmentMedia.MainFileName));
                    }
                }
                catch (OperationCanceledException)
                {
                    Logger.Verbose("Media Downloading from Alert of media cancelled");
                }
                catch (Exception ex)
                {
                    Logger.Warn("Error in downloading alert attachment " + ex);
                    await ErrorHandler.HandleAsync(Error.NotFound);
                }
            }
        }

        public void CancelDownloadMedia()
        {
            // Cancels any open still awaiting the old token; replacing the source keeps later
            // opens usable.
            token.Cancel();
            token = new CancellationTokenSource();
        }
        #endregion
        #region Alert Attachment 
        /// <summary>
        /// Returns true when the table is empty or holds only Ready or Failed entries. Example: {a:
        /// Ready, b: InPrgress} returns false.
        /// </summary>
        public bool IsDownloadCompleted()
        {
            foreach (KeyValuePair<string, MediaInfo.MediaStatus> item in downloadableMediaDictionary)
            {
                if (item.Value == MediaInfo.MediaStatus.InPrgress)
                    return false;
            }
            return true;
        }

        public bool IsDownloadableFileType(MediaType mediaType)
        {
            // Xml, Html and Kml are saved as files rather than opened in place; GetButtonText
            // picks its label from this test.
            return (mediaType == MediaType.Xml || mediaType == MediaType.Html || mediaType == MediaType.Kml);
        }

        public string GetButtonText(MediaType mediaType)
        {
            if (IsDownloadableFileType(mediaType))
            {
                return strings.download_file;
            }

            return strings.open_file;
        }

        /// <summary>
        /// Cached from the last fetched attachment so HandleDirectorySelectionAsync can repeat the
        /// copy into a chosen folder; it is null until GetAttachmentFileAsync succeeds on this
        /// instance.
        /// </summary>
        private string SourceFilePath { get; set; }

        private string MediaMimeType { get; set; }

        /// <summary>
        /// This method will download the Alert attachments and
        /// send it to the UI function to show download status.
        /// </summary>
        /// <param name="remoteId">Remote identifier.</param>
        /// <param name="mediaId">Media identifier.</param> 
        /// <param name="fileName">File name.</param>     
        /// <param name="updateUIAction">Update UIAction.</param> 
        /// <param name="initializeDownloading">Initialize downloading</param>
        public async void OnDownloadButtonClick(string remoteId, string mediaId, string fileName, Action<bool> updateUIAction, Action initializeDownloading)
        {
            // The callbacks are stored before the connectivity check, so even the offline branch
            // refreshes through the new callback.
            UpdateUIAction = updateUIAction;
            InitializeDownloading = initializeDownloading;
            if (CrossConnectivity.Current.IsConnected)
            {
                // Adding or overwriting both leave the entry InPrgress, so a repeat click on a
                // Failed or Ready item restarts it.
                if (!downloadableMediaDictionary.ContainsKey(mediaId))
                {
                    downloadableMediaDictionary.Add(mediaId, MediaInfo.MediaStatus.InPrgress);
                }
                else
                {
                    downloadableMediaDictionary[mediaId] = MediaInfo.MediaStatus.InPrgress;
                }

                await GetAttachmentFileAsync(remoteId, mediaId, fileName);
            }
            else //No internet connection available. Show network error message.
            {
                ErrorHandler.Handle(Error.CannotConnect);
                // Offline, the entry is left untouched and the UI just gets the current completion
                // state.
                UpdateUIAction?.Invoke(IsDownloadCompleted());
            }
        }

        /// <summary>
        /// Fetches without a cancellation token. A null result, a cancel or any exception all go to
        /// ShowErrorMessageAsync, which marks the entry Failed and may retry.
        /// </summary>
        private async Task GetAttachmentFileAsync(string remoteId, string mediaId, string fileName)
        {
            try
            {
                var alertAttachmentFile = await OrganizationConnection.Instance.MediaProvider.GetAlertMainMediaAsync(remoteId, mediaId);
                if (alertAttachmentFile != null)
                {
                    SourceFilePath = alertAttachmentFile.MainMediaFullFileName;
                    MediaMimeType = alertAttachmentFile.MainMimeType;
                    // The file manager may answer IN_PROGRESS and finish later through
                    // HandleDirectorySelectionAsync, which needs the path and mime type cached
                    // above.
                    var status = await CopyFileAsync(alertAttachmentFile.MainMediaFullFileName, fileName);
                    await HandleFileCopyStatusAsync(remoteId, mediaId, fileName, status);
                }
                else
                {
                    await ShowErrorMessageAsync(remoteId, mediaId, fileName);
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Verbose("Media Downloading from Alert of media cancelled");
                await ShowErrorMessageAsync(remoteId, mediaId, fileName);
            }
            catch (Exception ex)
            {
                Logger.Error("Error in downloading new attachment " + ex);
                await ShowErrorMessageAsync(remoteId, mediaId, fileName);
            }
        }

        public async Task HandleFileCopyStatusAsync(string remoteId, string mediaId, string fileName, FileCopyStatus status)
        {
            switch (status)
            {
                // Waits one second before marking Ready, then refreshes and shows the success
                // dialog. The indexer adds the key if it is missing, so this never throws on an
                // unknown id.
                case FileCopyStatus.SUCCESS:
                    await Task.Delay(1000);
                    downloadableMediaDictionary[mediaId] = MediaInfo.MediaStatus.Ready;
                    RefreshUI();
                    await ShowFileDownloadStatusDialogAsync(Error.Ok, fileName);
                    break;
                case FileCopyStatus.FAILURE:
                    await ShowErrorMessageAsync(remoteId, mediaId, fileName);
                    break;
                // A declined overwrite or a cancelled save both end as Ready without any dialog,
                // so the item no longer counts as downloading.
                case FileCopyStatus.DO_NOT_OVERRIDE:
                case FileCopyStatus.CANCEL:
                    downloadableMediaDictionary[mediaId] = MediaInfo.MediaStatus.Ready;
                    RefreshUI();
                    break;
                // The copy is still pending, so the entry stays InPrgress.
                case FileCopyStatus.IN_PROGRESS:
                    break;
                default:
                    Logger.Error("Unknown status type: " + status.ToString());
                    break;
            }
        }

        private async Task ShowErrorMessageAsync(string remoteId, string mediaId, string fileName)
        {
            // Marks the entry Failed after a one-second delay, then shows the cancel/retry dialog.
            await Task.Delay(1000);
            downloadableMediaDictionary[mediaId] = MediaInfo.MediaStatus.Failed;
            UpdateUIAction?.Invoke(IsDownloadCompleted());
            var status = await ShowFileDownloadStatusDialogAsync(Error.MobileFileDownloadingError, fileName);
            // Result 0 restarts the indicator and fetches again without setting the entry back to
            // InPrgress. A Failed entry changes only when a later status handler overwrites it,
            // and answering 0 each time repeats the cycle.
            if (status == 0)
            {
                InitializeDownloading?.Invoke();
                await GetAttachmentFileAsync(remoteId, mediaId, fileName);
            }
        }

        private async Task<FileCopyStatus> CopyFileAsync(string sourceFilePath, string destFileName, string directoryUriString = null, string mimeType = null)
        {
            // Resolves the file manager on every call and hands it RefreshUI,
            // InitializeDownloading and the file-exists prompt as callbacks it may invoke during
            // the copy.
            return await DiContainer.Default.Resolve<IFileManager>().CopyFileAsync(sourceFilePath, destFileName, RefreshUI, InitializeDownloading, FileAlreadyExistAsync, directoryUriString, mimeType);
        }

        private void RefreshUI()
        {
            UpdateUIAction?.Invoke(IsDownloadCompleted());
        }

        /// <summary>
        /// Passed to the file manager as its overwrite prompt; returns the index chosen from the
        /// cancel/replace dialog.
        /// </summary>
        public async Task<int> FileAlreadyExistAsync(string filename)
        {
            return await ShowFileDownloadStatusDialogAsync(Error.FileAlreadyExists, filename);
        }

        public async Task HandleDirectorySelectionAsync(string remoteId, string mediaId, string filename, string directoryUriString)
        {
            // A null or empty directory means no folder was picked and is handled exactly like
            // CANCEL, so the entry becomes Ready.
            if (string.IsNullOrEmpty(directoryUriString))
            {
                await HandleFileCopyStatusAsync(remoteId, mediaId, filename, FileCopyStatus.CANCEL);
                return;
            }

            // Copies the cached source path into the chosen folder, so GetAttachmentFileAsync must
            // have run first on this instance.
            var status = await CopyFileAsync(SourceFilePath, filename, directoryUriString, MediaMimeType);
            await HandleFileCopyStatusAsync(remoteId, mediaId, filename, status);
        }

        private async Task<int> ShowFileDownloadStatusDialogAsync(Error error, string fileName)
        {
            // Error.Ok gives the success dialog with one OK button. FileAlreadyExists gives
            // cancel/replace plus a callback that refreshes the UI. Any other error gives the
            // generic cancel/retry dialog.
            if (error == Error.Ok)
            {
                var dialog = new DialogModel(strings.file_download_success_title, string.Format(strings.file_download_success_message, fileName), new[] { strings.OK }, null);
                return await ShowDialogAsync(dialog);
            }

            if (error == Error.FileAlreadyExists)
            {
                var dialog = new DialogModel(errors.file_already_exists_title, string.Format(errors.file_already_exists_message, fileName), new[] { strings.cancel, strings.replace }, () => { UpdateUIAction?.Invoke(IsDownloadCompleted()); });
                return await ShowDialogAsync(dialog);
            }

            var generalDialog = new DialogModel(errors.mobile_file_downloading_error_title, string.Format(errors.mobile_file_downloading_error_message, fileName), new[] { strings.cancel, strings.retry }, null);
            return await ShowDialogAsync(generalDialog);
        }

        public async Task<MediaInfo.MediaStatus> GetDownloadStatus(string mediaID)
        {
            // Asks the media provider directly and does not consult the local status table.
            return await OrganizationConnection.Instance.MediaProvider.GetAlertAttachmentMediaDownloadStatus(mediaID);
        }
        #endregion
    }
}
