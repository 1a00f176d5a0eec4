/*
 * Base for the BLE transport services. It finds which supported GATT service a connected device
 * exposes and creates the matching subclass. It gives subclasses the device, its peripheral and
 * characteristic lookup, while they supply registration, writing and Cleanup, which the finalizer
 * also runs. The device is held weakly, so any access after it has been collected throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Bluetooth.utils;

using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;

namespace Bluetooth.service
{
    internal abstract class IBleService {

        /// <summary>
        /// UUIDs of the two services this layer can drive.
        /// </summary>
        internal static readonly Guid[] SERVICE_GUIDS = {
            TioService.TIO_SERVICE_GUID,
            EsioService.ESIO_SERVICE_GUID
        };

        /// <summary>
        /// A service starts at MTU 20 until a subclass negotiates another value.
        /// </summary>
        protected const int DEFAULT_MTU = 20;
        protected const int MTU_DESIRED = 256;

        // necessary to break circular links
        private readonly WeakReference<BleDevice> _device;

        protected IService _service;

        protected BleDevice Device
        {
            get
            {
                // Throws once the BleDevice has been collected, and Peripheral and
                // FindCharacteristic go through this getter too.
                if (!_device.TryGetTarget(out BleDevice device))
                {
                    throw new ArgumentNullException("No device available");
                }
                return device;
            }
        }

        protected IDevice Peripheral => Device.Peripheral;

        public string Name => GetType().Name;

        public int Mtu { get; protected set; }

        protected IBleService(BleDevice device, IService service)
        {
            // Name is the concrete subclass's type name.
            global::Plugin.BLE.Abstractions.Trace.Message("Found service: " + Name);
            _device = new WeakReference<BleDevice>(device);
            _service = service;
            Mtu = DEFAULT_MTU;
        }

        internal static async Task<IBleService> DiscoverServiceAsync(BleDevice device, CancellationToken token)
        {
            // Requires a connected peripheral before service discovery.
            ObjectUtils.AssertConnection(device.Peripheral);
            IReadOnlyList<IService> services = await RxUtils.ToCancellableTask(t => device.Peripheral.GetServicesAsync(t), token);
            // Services are checked in the order the peripheral returns them, and the first one
            // matching either UUID is used.
            foreach (IService service in services)
            {
                if (service.Id.Equals(EsioService.ESIO_SERVICE_GUID))
                {
                    return new EsioService(device, service);
                }
                else if (service.Id.Equals(TioService.TIO_SERVICE_GUID))
                {
                    return new TioService(device, service);
                }
            }
            // A device with neither service fails to connect here.
            throw new DeviceConnectionException(device.Id, device.Name, "No usable service found");
        }

        internal abstract Task RegisterServiceAsync(CancellationToken token, bool skipDiscovery = false);

        internal abstract Task Write(byte[] bytes, CancellationToken token);

        /// <summary>
        /// Matches by exact Guid; the lambda builds the DeviceConnectionException used when no
        /// characteristic matches.
        /// </summary>
        protected ICharacteristic FindCharacteristic(IReadOnlyList<ICharacteristic> characteristics, Guid guid) =>
            characteristics.Where(ch => ch.Id.Equals(guid))
                .First(() => new DeviceConnectionException(Peripheral.Id, Peripheral.Name, "Unable to find characteristic with guid " + guid));

        /// <summary>
        /// Returns null when the characteristic is absent, for optional ones.
        /// </summary>
        protected static ICharacteristic FindCharacteristicOpt(IReadOnlyList<ICharacteristic> characteristics, Guid guid) =>
            characteristics.Where(ch => ch.Id.Equals(guid)).FirstOrDefault();


        internal abstract void Cleanup();

        /// <summary>
        /// Cleanup also runs from the finalizer, so a subclass's Cleanup has to cope with nothing
        /// having been registered.
        /// </summary>
        ~IBleService()
        {
            Cleanup();
        }
    }
}
