/*
 * Runs a credit-based UART over GATT writes and notifications. RegisterServiceAsync resets state,
 * finds the UART characteristics, subscribes to MTU, credit and data notifications, and adopts the
 * peer's MTU when both MTU characteristics exist. It then grants the local credit count and waits
 * until the peer has granted at least one credit. Write sends MTU-sized chunks and spends one
 * remote credit per chunk. OnCreditsUpdated adds remote credits, and OnDataReceived spends local
 * credits and tops them up. A one-slot lock keeps credit grants and data writes from overlapping.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

using Bluetooth.utils;

using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

using Trace = Plugin.BLE.Abstractions.Trace;

namespace Bluetooth.service
{
    /**
     * Implementation based on Apache NimBLE stack
     */
    internal class TioService : IBleService
    {
        public static readonly Guid TIO_SERVICE_GUID
            = Guid.Parse("0000FEFB-0000-1000-8000-00805F9B34FB");

        private static readonly Guid UART_RX_UUID
            = Guid.Parse("00000001-0000-1000-8000-008025000000");
        private static readonly Guid UART_TX_UUID
            = Guid.Parse("00000002-0000-1000-8000-008025000000");

        private static readonly Guid UART_RX_CREDITS_UUID
            = Guid.Parse("00000003-0000-1000-8000-008025000000");

        private static readonly Guid UART_TX_CREDITS_UUID
            = Guid.Parse("00000004-0000-1000-8000-008025000000");

        private static readonly Guid UART_RX_MTU_UUID
            = Guid.Parse("00000009-0000-1000-8000-008025000000");
        private static readonly Guid UART_TX_MTU_UUID
            = Guid.Parse("0000000A-0000-1000-8000-008025000000");

        /// <summary>
        /// Ceiling for both sides' credit counts and the maximum of the remote credit semaphore.
        /// </summary>
        private const byte MAX_CREDITS_COUNT = 64;
        /// <summary>
        /// When local credits drop to this value, they are topped back up to 64.
        /// </summary>
        private const byte DEFAULT_MIN_CREDITS_COUNT = 16;

        /// <summary>
        /// Outgoing data is written here without response, while _txChar notifications carry
        /// incoming data.
        /// </summary>
        private ICharacteristic _rxChar;
        private ICharacteristic _txChar;

        // local credits characteristic
        private ICharacteristic _rxCreditsChar;

        // remote credits characteristic
        private ICharacteristic _txCreditsChar;

        private ICharacteristic _rxMtuChar;
        // remote Mtu
        private ICharacteristic _txMtuChar;

        // should not overflow
        private byte _localCredits;
        // should not overflow
        private SemaphoreSlim _remoteCredits;

        /// <summary>
        /// One slot, shared by Write and GrantLocalCredits so that their characteristic writes
        /// never overlap.
        /// </summary>
        private SemaphoreSlim _writeLock;

        internal TioService(BleDevice device, IService service) : base(device, service) { }

        internal override async Task RegisterServiceAsync(CancellationToken token, bool skipDiscovery = false)
        {
            ObjectUtils.AssertConnection(Peripheral);
            // Cleanup detaches earlier handlers and resets credits to 64 and MTU to 20, so a
            // repeat registration starts from the same state.
            Cleanup();

            // With skipDiscovery, the service passed to the constructor is used as it is.
            if (!skipDiscovery)
            {
                _service = await RxUtils.ToCancellableTask(t => Peripheral.GetServiceAsync(TIO_SERVICE_GUID, t), token).ConfigureAwait(false);
                if (_service == null)
                {
                    throw new DeviceConnectionException(Peripheral.Id, Peripheral.Name, "TIO service not found");
                }
                Trace.Message("Found service: " + Name);
            }

            IReadOnlyList<ICharacteristic> characteristics = await RxUtils.ToCancellableTask(() => _service.GetCharacteristicsAsync(), token).ConfigureAwait(false);
            _rxChar = FindCharacteristic(characteristics, UART_RX_UUID);
            _rxChar.WriteType = CharacteristicWriteType.WithoutResponse;
            _txChar = FindCharacteristic(characteristics, UART_TX_UUID);

            _rxCreditsChar = FindCharacteristic(characteristics, UART_RX_CREDITS_UUID);
            _rxCreditsChar.WriteType = CharacteristicWriteType.WithResponse;
            _txCreditsChar = FindCharacteristic(characteristics, UART_TX_CREDITS_UUID);

            _rxMtuChar = FindCharacteristicOpt(characteristics, UART_RX_MTU_UUID);
            _txMtuChar = FindCharacteristicOpt(characteristics, UART_TX_MTU_UUID);
            // The MTU exchange happens only when both MTU characteristics exist; otherwise MTU
            // stays at 20.
            bool hasMtu = _rxMtuChar != null && _txMtuChar != null;

            Trace.Message("Characteristics discovered");

            /*
             * Registering notifications
             */
            Task<UInt16> remoteMtu = null; // not disposable in this version of RxXam
            if (hasMtu)
            {
                _rxMtuChar.WriteType = CharacteristicWriteType.WithResponse;
                // The task waiting for the first MTU notification is created before notifications
                // are enabled, so a value sent straight away is not lost; it completes with that
                // 16-bit little-endian value.
                remoteMtu = Observable.FromEventPattern<CharacteristicUpdatedEventArgs>(
                    h => _txMtuChar.ValueUpdated += h,
                    h => _txMtuChar.ValueUpdated -= h
                ).Take(1).Select(ch => BinaryPrimitives.ReadUInt16LittleEndian(ch.EventArgs.Characteristic.Value)).ToTask(token);
                await RxUtils.InvokeOnMainThreadAsync(() => _txMtuChar.StartUpdatesAsync(), token).ConfigureAwait(false);
                Trace.Message("Mtu notification subscribed");
            }

            _writeLock = new SemaphoreSlim(1, 1);
            // Starts at zero, so writes block until the peer grants credits.
            _remoteCredits = new SemaphoreSlim(0, MAX_CREDITS_COUNT);
            // The handler is attached before notifications are enabled, so no credit grant is
            // missed.
            _txCreditsChar.ValueUpdated += OnCreditsUpdated;
            await RxUtils.InvokeOnMainThreadAsync(() => _txCreditsChar.StartUpdatesAsync(), token).ConfigureAwait(false);
            Trace.Message("Credits notification subscribed");

            // device data observable subscription
            Device.DataReceived = Observable.FromEventPattern<CharacteristicUpdatedEventArgs>(
                h => _txChar.ValueUpdated += h,
                h => _txChar.ValueUpdated -= h
            ).SelectMany(data => data.EventArgs.Characteristic.Value);

            // raw data subscription for debug
            Debug.RegisterRawData(_txChar);

            // Local credits are counted per notification, not per byte.
            _txChar.ValueUpdated += OnDataReceived;
            await RxUtils.InvokeOnMainThreadAsync(() => _txChar.StartUpdatesAsync(), token).ConfigureAwait(false);
            Trace.Message("read data notification subscribed");

            /*
             * negotiation
             */

            if (hasMtu)
            {
                // Waits for the peer's MTU and writes the same value back. Then 64 local credits
                // are granted, one remote credit is awaited and released again, which confirms the
                // peer granted credits without spending any.
                UInt16 p = await remoteMtu.ConfigureAwait(false);
                Mtu = p;
                Trace.Message($"on Mtu Updated {Mtu}");
                byte[] value = new byte[2];
                BinaryPrimitives.WriteUInt16LittleEndian(value, (UInt16)Mtu);
                await RxUtils.InvokeOnMainThreadAsync(() => _rxMtuChar.WriteAsync(value, token), token).ConfigureAwait(false);
                Trace.Message($"grant mtu {Mtu}");
            }

            // by this point, we should not have received the data, and the device credits are still zero
            // send desired local credits
            await GrantLocalCredits(_localCredits, token, throwException: true).ConfigureAwait(false);
            // wait (for a while) till we get remote credits
            await _remoteCredits.WaitAsync(token).ConfigureAwait(false);
            // release back
            _remoteCredits.Release();
        }

        internal override async Task Write(byte[] bytes, CancellationToken token)
        {
            ObjectUtils.AssertConnection(Peripheral);

            // A chunk's credit is taken before the write lock; a chunk written successfully keeps
            // its credit spent, and only a failed write hands it back.
            foreach (IEnumerable<byte> chunk in bytes.Split(Mtu))
            {
                // Cancellation is checked between chunks, and chunks already sent stay sent.
                token.ThrowIfCancellationRequested();
                // wait for a credit
                await _remoteCredits.WaitAsync(token).ConfigureAwait(false);
                try
                {
                    // wait for a write lock
                    await _writeLock.WaitAsync(token).ConfigureAwait(false);
                    try
                    {
                        // write operation: this updates the Local credits counter
                        await RxUtils.InvokeOnMainThreadAsync(() => _rxChar.WriteAsync(chunk.ToArray(), token), token).ConfigureAwait(false);
                    }
                    finally
                    {
                        _writeLock.Release();
                    }
                }
                catch (Exception)
                {
                    // release the grabbed credit
                    _remoteCredits.Release();
                    // The credit is returned before the original exception reaches the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes the count as a single byte under the write lock; a failure is only logged unless
        /// throwException is set, which registration does and the refill from OnDataReceived does
        /// not.
        /// </summary>
        private async Task GrantLocalCredits(byte credits, CancellationToken token = default, bool throwException = false)
        {
            // wait for a lock
            await _writeLock.WaitAsync(token).ConfigureAwait(false);
            try
            {
                await RxUtils.InvokeOnMainThreadAsync(() => _rxCreditsChar.WriteAsync(new[] { credits }, token), token).ConfigureAwait(false);
                Trace.Message($"GrantLocalCredits {credits}");

            }
            catch (Exception exception)
            {
                Trace.Message($"Failed to GrantLocalCredits: {exception}");
                if (throwException)
                {
                    throw;
                }
            }
            finally
            {
                _writeLock.Release();
            }
        }

        private void OnCreditsUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            // The first byte of the notification is the number of credits the peer grants.
            byte credits = e.Characteristic.Value[0];
            try
            {
                // A grant of 0 makes Release throw ArgumentOutOfRangeException, which the last
                // catch swallows.
                _remoteCredits.Release(credits);
            }
            catch (SemaphoreFullException)
            {
                // we cannot have more than max counter
                // BUG: BlueKitchen sends 1 credit too much if late configured
                Trace.Message("Credit semaphore full!");
                // A grant that would pass 64 fills the count to exactly 64 instead: with 60 held
                // and 10 granted, Release(10) throws, and 4 are then released.
                int missing = MAX_CREDITS_COUNT - _remoteCredits.CurrentCount;
                if (missing > 0)
                {
                    _ = _remoteCredits.Release(missing);
                }
            }
            catch
            {
                // ignored
            }

            Trace.Message($"on Credit updated {credits}; total = {_remoteCredits.CurrentCount} ");
        }

        private void OnDataReceived(object sender, CharacteristicUpdatedEventArgs e)
        {

            // Each data notification uses one local credit.
            _localCredits--;

            if (_localCredits <= DEFAULT_MIN_CREDITS_COUNT)
            {
                // Grants the difference back up to 64: at 17 credits, the next notification leaves
                // 16, which grants 48 and sets the count to 64 before the write completes.
                byte newCredits = (byte)(MAX_CREDITS_COUNT - _localCredits);
                _localCredits = MAX_CREDITS_COUNT;
                // Not awaited and given no cancellation token, so a failed grant is only logged.
                _ = GrantLocalCredits(newCredits);
            }

            Trace.Message($"on Data received; local credits: {_localCredits}");
        }

        internal override void Cleanup()
        {
            if (_txChar != null)
            {
                _txChar.ValueUpdated -= OnDataReceived;
            }
            if (_txCreditsChar != null)
            {
                _txCreditsChar.ValueUpdated -= OnCreditsUpdated;
            }

            // The handlers are removed before the semaphores are disposed, and
            // RegisterServiceAsync creates new semaphores.
            _remoteCredits?.Dispose();
            _writeLock?.Dispose();
            Debug.Clear();

            // RegisterServiceAsync grants this value to the peer on the next registration.
            _localCredits = MAX_CREDITS_COUNT;
            Mtu = DEFAULT_MTU;
            // recreated on demand
            _remoteCredits = null;
            _writeLock = null;


        }

    }
}
