using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth.dataModel;
using Bluetooth.exception;
using Bluetooth.message;
using Bluetooth.utils;
using Plugin.BLE.Abstractions;
using Trace = Plugin.BLE.Abstractions.Trace;

namespace Bluetooth
{
    public sealed partial class BleManager
    {
        #region Send and receive

        /// <summary>
        /// Sends the message and waits for the answer that carries its id. A try ends when the
        /// write or the wait times out, or when the device answers KO busy, timeout or corrupted
        /// (after busy it first waits BUSY_WAIT_MS); the next try goes out with a new id.
        /// Frames with a bad CRC or another id are skipped. After maxTries tries a
        /// MessageTimeoutException is thrown; other errors end the exchange at once.
        /// </summary>
        private async Task<T> SendAndReceive<T>(BleDevice device, BleMessage<T> message, byte maxTries,
            int sendTimeoutMs, int answerTimeoutMs, CancellationToken token, byte? version,
            params object[] data) where T : IBleData
        {
            token.ThrowIfCancellationRequested();

            TaskCompletionSource<T> answer = null;
            message.ComposeMessage(version, data);

            using var subscription = device.DataReceived.Subscribe(b =>
            {
                lock (message)
                {
                    if (answer is null || answer.Task.IsCompleted || !message.WriteAnswer(b))
                        return;

                    try
                    {
                        answer.TrySetResult(message.ParseMessage());
                    }
                    catch (CorruptedMessageException e) when (!message.IsKoAnswer())
                    {
                        // A damaged frame or the answer to an earlier try: wait for the next one.
                        Trace.Message("Answer skipped: " + e.Message);
                    }
                    catch (Exception e)
                    {
                        answer.TrySetException(e);
                    }
                }
            });

            for (var attempt = 1; attempt <= maxTries; attempt++)
            {
                token.ThrowIfCancellationRequested();

                lock (message)
                {
                    if (attempt > 1)
                        message.IncrementId();

                    message.ClearAnswer();
                    answer = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                }

                try
                {
                    using (var sendTimeout = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        sendTimeout.CancelAfter(sendTimeoutMs);
                        await Send(device, message, sendTimeout.Token);
                    }

                    var finished = await Task.WhenAny(answer.Task, Task.Delay(answerTimeoutMs, token));
                    if (finished == answer.Task)
                        return await answer.Task;

                    token.ThrowIfCancellationRequested();
                    Trace.Message($"No answer to {message.QueryCode} (try {attempt} of {maxTries})");
                }
                catch (OperationCanceledException) when (!token.IsCancellationRequested)
                {
                    Trace.Message($"Send of {message.QueryCode} timed out (try {attempt} of {maxTries})");
                }
                catch (InvalidMessageException e) when (e is BusyException or MessageTimeoutException
                                                       or CorruptedMessageException)
                {
                    Trace.Message($"Device refused {message.QueryCode}: {e.Message} (try {attempt} of {maxTries})");
                    if (e is BusyException)
                        await Task.Delay(BUSY_WAIT_MS, token);
                }
            }

            throw new MessageTimeoutException((int)message.QueryCode, message.QueryVersion,
                $"No answer after {maxTries} tries", true);
        }

        #endregion

        #region UpDownModel

        /// <summary>
        /// Announces the file (type, size, hash, signature), then sends it from the offset the
        /// device answers with. The device checks the hash of the whole file before its last OK.
        /// </summary>
        internal async Task<FileTransfer> Upload(BleDevice device, FileTransfer.UploadType type,
            FileTransfer fileTransfer, IProgress<int> progress, CancellationToken defToken)
        {
            defToken.ThrowIfCancellationRequested();
            device.AssertConnection();

            SetBusy();
            try
            {
                TokenSource = CancellationTokenSource.CreateLinkedTokenSource(defToken);
                var token = TokenSource.Token;

                // Start uploading - set a higher connection interval
                device.Peripheral.UpdateConnectionInterval(ConnectionInterval.High);
                using var startMessage = new UploadMessage(device);
                try
                {
                    await using var uploadStream = fileTransfer.File.OpenRead();

                    var uploadParams = await SendAndReceive(device, startMessage, MAX_TRIES,
                        SEND_TIMEOUT_MS, UPLOAD_REQ_TIME, token, null, type, fileTransfer);

                    progress?.Report(0);
                    await UploadData(device, uploadStream, uploadParams, progress, token);

                    return fileTransfer;
                }
                catch (Exception e)
                {
                    if (!IsOn)
                        throw new BleNotEnabledException(e);

                    // BLE and cancellation errors are rethrown with their original stack; all
                    // others are wrapped as an invalid-message failure.
                    if (e is BleException or OperationCanceledException)
                        ExceptionDispatchInfo.Capture(e).Throw();

                    throw new InvalidMessageException((int)startMessage.QueryCode, startMessage.QueryVersion,
                        "Upload failed", e, false);
                }
            }
            finally
            {
                // Ask connection interval to go back to normal
                device.Peripheral.UpdateConnectionInterval(ConnectionInterval.Default);
                _busy = false;
            }
        }

        #endregion
    }
}
