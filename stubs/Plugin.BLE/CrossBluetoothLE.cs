// Stand-in for Plugin.BLE's CrossBluetoothLE (the package is not served here): instead of the
// phone's Bluetooth adapter, an adapter that is on and holds the simulated boards of devices.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Simulation;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        private static readonly Lazy<SimulatedBluetoothLE> Implementation =
            new Lazy<SimulatedBluetoothLE>(() => new SimulatedBluetoothLE(BoardData.Load()), true);

        public static IBluetoothLE Current => Implementation.Value;

        /// <summary>The simulated adapter behind Current, to switch it or reach its boards.</summary>
        public static SimulatedBluetoothLE Simulated => Implementation.Value;
    }
}

namespace Plugin.BLE.Simulation
{
    /// <summary>
    /// The phone's Bluetooth: on unless switched off, with one adapter that finds the simulated
    /// boards around it.
    /// </summary>
    public class SimulatedBluetoothLE : IBluetoothLE
    {
        private volatile bool _isOn = true;

        public SimulatedBluetoothLE(IEnumerable<BoardData> boards)
        {
            SimulatedAdapter = new SimulatedAdapter(this, boards.Select(b => new SimulatedPeripheral(b)).ToList());
        }

        public bool IsOn => _isOn;

        public IAdapter Adapter => SimulatedAdapter;

        public SimulatedAdapter SimulatedAdapter { get; }

        public IReadOnlyList<SimulatedPeripheral> Peripherals => SimulatedAdapter.Peripherals;

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        /// <summary>Switches Bluetooth off (every link drops) or back on, as the user would.</summary>
        public void Switch(bool on)
        {
            if (on == _isOn)
                return;

            if (!on)
            {
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs(BluetoothState.On, BluetoothState.TurningOff));
                _isOn = false;
                SimulatedAdapter.DropAll();
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs(BluetoothState.TurningOff, BluetoothState.Off));
            }
            else
            {
                _isOn = true;
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs(BluetoothState.Off, BluetoothState.On));
            }
        }
    }

    public class SimulatedAdapter : IAdapter
    {
        private const int CONNECT_DELAY_MS = 50;

        private readonly SimulatedBluetoothLE _bluetooth;
        private int _scanning;

        internal SimulatedAdapter(SimulatedBluetoothLE bluetooth, IReadOnlyList<SimulatedPeripheral> peripherals)
        {
            _bluetooth = bluetooth;
            Peripherals = peripherals;
        }

        public IReadOnlyList<SimulatedPeripheral> Peripherals { get; }

        public bool IsScanning => Volatile.Read(ref _scanning) > 0;

        public ScanMode ScanMode { get; set; } = ScanMode.Balanced;

        /// <summary>How long one scan lasts, in milliseconds.</summary>
        public int ScanTimeout { get; set; } = 10000;

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        /// <summary>
        /// Reports each board in range that advertises one of the services and passes the filter,
        /// then listens until the scan time is over or the token cancels.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null,
            Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false,
            CancellationToken cancellationToken = default)
        {
            if (!_bluetooth.IsOn)
                throw new InvalidOperationException("Bluetooth is off");

            Interlocked.Increment(ref _scanning);
            try
            {
                foreach (var peripheral in Peripherals)
                {
                    if (cancellationToken.IsCancellationRequested || !_bluetooth.IsOn)
                        break;
                    if (!peripheral.InRange || peripheral.State == DeviceState.Connected)
                        continue;
                    if (serviceUuids != null && serviceUuids.Length > 0 && !serviceUuids.Contains(peripheral.ServiceId))
                        continue;
                    if (deviceFilter != null && !deviceFilter(peripheral))
                        continue;

                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = peripheral });
                }

                try
                {
                    await Task.Delay(ScanTimeout, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // A cancelled scan simply stops.
                }
            }
            finally
            {
                Interlocked.Decrement(ref _scanning);
            }
        }

        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default,
            CancellationToken cancellationToken = default)
        {
            var peripheral = (SimulatedPeripheral)device;
            await Task.Delay(CONNECT_DELAY_MS, cancellationToken);

            if (!_bluetooth.IsOn || !peripheral.InRange)
                throw new DeviceConnectionException(peripheral.Id, peripheral.Name, "Device unreachable");

            peripheral.Link(true);
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            var peripheral = (SimulatedPeripheral)device;
            if (peripheral.State == DeviceState.Connected)
            {
                peripheral.Link(false);
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = peripheral });
            }
            return Task.CompletedTask;
        }

        /// <summary>The link to the board drops on the board's side, e.g. out of range.</summary>
        public void LoseLink(SimulatedPeripheral peripheral, string reason = "Link lost")
        {
            if (peripheral.State != DeviceState.Connected)
                return;

            peripheral.Link(false);
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = peripheral, ErrorMessage = reason });
        }

        internal void DropAll()
        {
            foreach (var peripheral in Peripherals.Where(p => p.State == DeviceState.Connected))
            {
                peripheral.Link(false);
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = peripheral });
            }
        }
    }
}
