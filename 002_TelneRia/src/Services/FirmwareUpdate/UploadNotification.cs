/*
 * Wraps a single progress snapshot of a firmware update: the updater's current state, plus an
 * optional upload percentage and an optional count of installation seconds remaining. Each
 * predicate compares the stored state against one value of FirmwareUpdateManager.State, so a
 * consumer can branch on a notification without touching the enum directly. IsError combines
 * several of the error predicates into one failure test.
 */
using System;
namespace Telneria.Services.FirmwareUpdate
{
    public class UploadNotification
    {
        public FirmwareUpdateManager.State state { get; set; }
        /// <summary>
        /// Nullable, and the constructor stores the value as given, so readers must handle null as
        /// well as any out-of-range number.
        /// </summary>
        public int? uploadPercent { get; set; }
        public int? installationSecondsRemain { get; set; }

        /// <summary>
        /// Stores the arguments without checking them, so a state and values that do not match are
        /// kept as they are.
        /// </summary>
        public UploadNotification(FirmwareUpdateManager.State state, int? uploadPercent, int? installationSecondsRemain)
        {

            this.state = state;
            this.uploadPercent = uploadPercent;
            this.installationSecondsRemain = installationSecondsRemain;
        }

        public bool IsGetInfoError()
        {
            return state.Equals(FirmwareUpdateManager.State.ERROR_GET_INFO);
        }

        public bool IsGetLastFirmwareError()
        {
            return state.Equals(FirmwareUpdateManager.State.ERROR_GET_LAST_FIRMWARE);
        }

        public bool IsDownloadFirmwareError()
        {
            return state.Equals(FirmwareUpdateManager.State.ERROR_DOWNLOAD_FIRMWARE);
        }

        public bool IsUploadingError()
        {
            return state.Equals(FirmwareUpdateManager.State.ERROR_UPLOADING);
        }

        public bool IsCheckInstallationError()
        {
            return state.Equals(FirmwareUpdateManager.State.ERROR_CHECK_INSTALLATION);
        }

        public bool IsConnectionError()
        {
            return state.Equals(FirmwareUpdateManager.State.ERROR_CONNECTION);
        }

        public bool IsNotificationError()
        {
            return state.Equals(FirmwareUpdateManager.State.ERROR_NOTIFICATION);
        }

        /// <summary>
        /// Kept apart from IsError: a notification in INTERMEDIATE_ERROR returns false from
        /// IsError.
        /// </summary>
        public bool IsIntermediateError(){
            return state.Equals(FirmwareUpdateManager.State.INTERMEDIATE_ERROR);
        }

        /// <summary>
        /// True for seven ERROR_* states only. ERROR_LOG and INTERMEDIATE_ERROR are not in this
        /// list, so callers that need those must call IsLogError or IsIntermediateError.
        /// </summary>
        public bool IsError(){
            return IsConnectionError() || IsGetInfoError() || IsGetLastFirmwareError() || IsDownloadFirmwareError() || IsUploadingError() || IsCheckInstallationError() || IsNotificationError();
        }

        /// <summary>
        /// This and the later checks are internal, so they can be called only from inside this
        /// assembly.
        /// </summary>
        internal bool IsSuccess()
        {
            return state.Equals(FirmwareUpdateManager.State.SUCCESS);
        }

        internal bool IsInit()
        {
            return state.Equals(FirmwareUpdateManager.State.INIT);
        }

        internal bool IsSearchingDevice()
        {
            return state.Equals(FirmwareUpdateManager.State.SEARCHING_DEVICE);
        }

        internal bool IsLogSuccess()
        {
            return state.Equals(FirmwareUpdateManager.State.SUCCESS_LOG);
        }

        internal bool IsLogError()
        {
            return state.Equals(FirmwareUpdateManager.State.ERROR_LOG);
        }

        internal bool IsGetInfo()
        {
            return state.Equals(FirmwareUpdateManager.State.GET_INFO);
        }

        internal bool IsCheckFirmware()
        {
            return state.Equals(FirmwareUpdateManager.State.CHECK_FIRMWARE);
        }

        internal bool IsDownloadFirmware()
        {
            return state.Equals(FirmwareUpdateManager.State.DOWNLOAD_FIRMWARE);
        }

        internal bool IsUploading()
        {
            return state.Equals(FirmwareUpdateManager.State.UPLOADING);
        }

        internal bool IsInstalling()
        {
            return state.Equals(FirmwareUpdateManager.State.INSTALLING);
        }

        internal bool IsCheckInstallation()
        {
            return state.Equals(FirmwareUpdateManager.State.CHECK_INSTALLATION);
        }

        internal bool IsUploadNotification()
        {
            return state.Equals(FirmwareUpdateManager.State.UPLOAD_NOTIFICATION);
        }
    }
}
