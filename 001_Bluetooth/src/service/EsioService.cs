/*
 * Sets up one BLE GATT service on a connected peripheral and sends data through it.
 * RegisterServiceAsync looks up the service, negotiates the MTU and picks the read and write
 * characteristics. It then publishes incoming notifications as a byte stream on
 * Device.DataReceived and turns notifications on. Write sends a payload in MTU-sized pieces
 * through the write characteristic, so it depends on Mtu and _writeChar being set by a completed
 * registration.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bluetooth.utils;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Xamarin.Essentials;

namespace Bluetooth.service
{
    class EsioService : IBleService
    {
        /// <summary>
        /// Service UUID in the 128-bit Bluetooth base UUID form, looked up by GetServiceAsync
        /// during discovery.
        /// </summary>
        public static readonly Guid ESIO_SERVICE_GUID = Guid.Parse("0000FD38-0000-1000-8000-00805F9B34FB");
        
        /// <summary>
        /// Write sends its outgoing chunks to this characteristic, while notifications on the
        /// CHAR_READ_GUID characteristic become DataReceived.
        /// </summary>
        private static readonly Guid CHAR_WRITE_GUID = Guid.Parse("6E400002-B5A3-F393-E0A9-E50E24DCCA9E");
        private static readonly Guid CHAR_READ_GUID = Guid.Parse("6E400003-B5A3-F393-E0A9-E50E24DCCA9E");

        private ICharacteristic _writeChar;
        private ICharacteristic _readChar;
        
        
        internal EsioService(BleDevice device, IService service) : base(device, service)
        {
        }



        /// <summary>
        /// Calling this again rebuilds the characteristic references and the DataReceived stream.
        /// With skipDiscovery, the _service already held is used as is.
        /// </summary>
        internal override async Task RegisterServiceAsync(CancellationToken token, bool skipDiscovery = false)
        {
            ObjectUtils.AssertConnection(Peripheral);
            Cleanup();
            
            //discover
            if (!skipDiscovery)
            {
                _service = await RxUtils.ToCancellableTask(t => Peripheral.GetServiceAsync(ESIO_SERVICE_GUID, t), token);
                if (_service == null)
                {
                    throw new DeviceConnectionException(Peripheral.Id, Peripheral.Name, "ESIO service not found");
                }

                Trace.Message("Found service: " + Name);
            }
            
            
            //update connection
            var negotiatedMtu = await RxUtils.ToCancellableTask(() => Peripheral.RequestMtuAsync(MTU_DESIRED), token);
            // Sets a floor of 20: a negotiated 0 or 17 gives 20, while 185 stays 185. Write uses
            // this value as its chunk size.
            Mtu = (negotiatedMtu >= 20) ? negotiatedMtu : 20;
            Trace.Message("Mtu negotiated: " + Mtu);


            //query characteristics
            var chars = await RxUtils.ToCancellableTask(() => _service.GetCharacteristicsAsync(), token);
            _readChar = FindCharacteristic(chars, CHAR_READ_GUID);
            _writeChar = FindCharacteristic(chars, CHAR_WRITE_GUID);
            // With response, each chunk write completes only after the peripheral acknowledges it,
            // and the sequential awaits in Write wait for that.
            _writeChar.WriteType = CharacteristicWriteType.WithResponse;
            Trace.Message($"Characteristics discovered");

            // The ValueUpdated handler is attached only while something subscribes. SelectMany
            // flattens each notification's Value array into single bytes, so consumers see one
            // continuous byte sequence with no packet boundaries.
            Device.DataReceived = Observable.FromEventPattern<CharacteristicUpdatedEventArgs>(h => _readChar.ValueUpdated += h, h => _readChar.ValueUpdated -= h) //raw
                .SelectMany(data => data.EventArgs.Characteristic.Value);
            Debug.RegisterRawData(_readChar);
            
            //subscribe 
            await RxUtils.InvokeOnMainThreadAsync(() => _readChar.StartUpdatesAsync(), token);
            Trace.Message("Characteristics subscribed");

            //request update of connection interval
            MainThread.BeginInvokeOnMainThread(() => Peripheral.UpdateConnectionInterval(ConnectionInterval.Normal));
            Trace.Message("updated connection interval");
        }

        internal override async Task Write(byte[] bytes, CancellationToken token)
        {
            ObjectUtils.AssertConnection(Peripheral);
            
            var chunks = RxUtils.Split(bytes, Mtu);
            
            foreach (var chunk in chunks)
            {
                // Cancellation is checked between chunks, so the chunks already written stay on
                // the peripheral.
                token.ThrowIfCancellationRequested();
                await RxUtils.InvokeOnMainThreadAsync(() => _writeChar.WriteAsync(chunk.ToArray(), token), token)
                    .ConfigureAwait(false);
            }
        }

        internal override void Cleanup()
        {
            Debug.Clear();
        }
    }
}
