/*
 * Shows the live network status of the Bluetooth device during association. Init subscribes to the
 * connection handler of the device from the connection step and then asks it to connect. On the
 * first connected notification the subscription is dropped and a loop starts that polls
 * BleManager.Instance.ConnectedDevice for network info every five seconds. Each reading is copied
 * into SignalPower on the main thread, and SignalPower is created on the first one. GoNext
 * advances the process and only then cancels the loop through cts.
 */
using Bluetooth;
using Bluetooth.dataModel;
using Telneria.Models.Api;
using System;
using Xamarin.Forms;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Data.RestApi.network;
using Telneria.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace Telneria.ViewModels.AssociationProcess
{
    public class NetworkStatusStepViewModel : BaseViewModel
    {
        public static string TAG { get; } = "NetworkStatusStepViewModel";

        NetworkStatusLiveDiagnosticViewModel signalPower;

        /// <summary>
        /// Starts true so the spinner shows until the first reading arrives.
        /// </summary>
        public bool refreshing = true;
        public bool isNextRefreshing;

        public AssociationProcessViewModel Process { get; set; }
        public Command NextCommand { get; set; }
        public Pages.AssociationProcess.NetworkStatusStep.NetworkStatusStep PageBuilder { get; set; }
        public NetworkStatusLiveDiagnosticViewModel SignalPower { get => this.signalPower; set => this.SetValue(ref signalPower, value); }
        public bool IsRefreshing { get => this.refreshing; set => this.SetValue(ref refreshing, value); }
        public bool IsNextRefreshing { get => this.isNextRefreshing; set => this.SetValue(ref isNextRefreshing, value); }

        IDisposable connObservable;
        public System.Threading.CancellationTokenSource cts;

        public NetworkStatusStepViewModel(AssociationProcessViewModel process)
        {
            this.Process = process;
            this.NextCommand = new Command(this.GoNext);
        }

        public void Init()
        {
            this.GetConnectionAndReadNetworkStatus();
        }

        public void GetConnectionAndReadNetworkStatus()
        {
            // Disposing inside the callback ends the subscription after the first connected
            // notification, so the polling loop is started from it once.
            this.connObservable = Process.ConnectionStepViewModel.bleDevice.ConnectionHandler.Subscribe(o =>
            {
                if (o.IsConnected())
                {
                    connObservable.Dispose();
                    this.StartReadingNetworkStatus();
                }
            });

            // Subscribing before Connect lets the handler see the connection that Connect brings
            // up.
            Process.ConnectionStepViewModel.bleDevice.Connect();
        }

        public async void StartReadingNetworkStatus()
        {
            try
            {
                // Each call makes a new source; GoNext cancels only the latest one stored in cts.
                cts = new System.Threading.CancellationTokenSource();
                var token = cts.Token;

                while (!token.IsCancellationRequested)
                {
                    var info = await BleManager.Instance.ConnectedDevice.GetLastNetworkInfo(NetworkInfo.NetworkType.ALL, cts.Token);

                    // A null reading keeps the spinner on and leaves the last shown values; the
                    // loop keeps polling.
                    if (info == null)
                    {
                        this.IsRefreshing = true;
                    }
                    else
                    {
                        this.UpdateNetworkStatus(info);
                    }

                    // Cancelling cts makes this delay throw, and the catch below ends the loop.
                    await Task.Delay(5000, token);
                }
            }
            catch (Exception)
            {
                //presumo che il device sia stato disconnesso, completo il task
            }
        }

        private void UpdateNetworkStatus(NetworkInfo networkStatus)
        {
            // render is true only when SignalPower is created here, so the page is asked to render
            // it once, on the first reading.
            bool render = false;
            if (this.SignalPower == null)
            {
                if (networkStatus != null)
                {
                    this.SignalPower = new NetworkStatusLiveDiagnosticViewModel();
                    render = true;
                }
                else
                {
                    return;
                }
            }

            // Not awaited: the fields are copied later on the main thread, after this method has
            // returned.
            Device.InvokeOnMainThreadAsync(() =>
            {
                this.SignalPower.RegisteredToNetwork = networkStatus.RegistrationState;
                this.SignalPower.WifiConnection = networkStatus.Wifi != null;
                this.SignalPower.SignalStrenght = EquipmentLiveViewModel.GetSignalStrength(networkStatus);
                this.SignalPower.ConnectedToVebox = networkStatus.LastTransmissionState == NetworkInfo.TransmissionState.CONNECTED;
                this.SignalPower.NetworkType = EquipmentLiveViewModel.GetNetworkType(networkStatus);
                if (render && this.PageBuilder != null)
                {
                    this.PageBuilder.RenderSignalPower();
                }
                this.IsRefreshing = false;
            });
        }

        private async void GoNext()
        {
            // _nextClicked drops repeated taps while Next is still running.
            if (this._nextClicked) return;

            IsNextRefreshing = true;
            this._nextClicked = true;
            await this.Process.Next(TAG);
            // Polling continues until Next has returned, then stops.
            cts?.Cancel();
            this._nextClicked = false;
        }
        bool _nextClicked;
    }
}
