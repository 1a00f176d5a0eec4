/*
 * A Xamarin.Forms view that shows live equipment data as widgets placed in several stack layouts.
 * The first time its binding context becomes an EquipmentLiveViewModel, it stores that view model,
 * sets itself as the view model's PageBuilder and calls Initialize, so code holding PageBuilder
 * can call the Render methods. Each Render method rebuilds one stack from one view-model value and
 * hides the stack when there is nothing to show. The alarm, door status and status stacks have
 * their old widgets destroyed through IDestroyableEntity before being cleared. Destroy does the
 * same for those stacks and the temperature stack without removing the widgets.
 */
using Telneria.Interfaces;
using Telneria.Models.Api.DeviceModels;
using Telneria.Models.Database;
using Telneria.Pages.Equipment.Widget;
using Telneria.ViewModels;
using System;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LiveData : ContentView, LivePageBuilder, IDestroyableEntity, IDisposable
    {
        /// <summary>
        /// Set once the first suitable binding context arrives, so later context changes never
        /// re-run setup or switch to another view model.
        /// </summary>
        private Boolean Initialized = false;

        /// <summary>
        /// Assigned only in BindingContext_Changed; Render methods that read it throw
        /// NullReferenceException if called before that.
        /// </summary>
        private EquipmentLiveViewModel _viewModel;

        public LiveData()
        {
            InitializeComponent();

            AddEventHandler();
        }

        private void AddEventHandler()
        {
            this.BindingContextChanged += BindingContext_Changed;
        }

        void BindingContext_Changed(object sender, EventArgs e)
        {
            if (this.BindingContext is EquipmentLiveViewModel && this.BindingContext != null && !Initialized)
            {
                _viewModel = this.BindingContext as EquipmentLiveViewModel;
                Initialized = true;
                // PageBuilder is set before Initialize so any rendering that Initialize triggers
                // already has this view as its target.
                _viewModel.PageBuilder = this;
                _viewModel.Initialize();
            }
        }

        public void clearDiagnostics()
        {
            TemperatureRealTimeStack.Children.Clear();
        }

        public void RenderSignalPower()
        {
            // A null signal power empties and hides the network stack; otherwise a single widget
            // replaces whatever was there.
            if(_viewModel.SignalPower is null)
            {
                this.NetworkStatusRealTimeStack.Children.Clear();
                this.NetworkStatusRealTimeStack.IsVisible = false;                
                return;
            }

            this.NetworkStatusRealTimeStack.Children.Clear();
            this.NetworkStatusRealTimeStack.IsVisible = true;
            NetworkStatusLiveWidget alarmWidget = new NetworkStatusLiveWidget(_viewModel.SignalPower);
            this.NetworkStatusRealTimeStack.Children.Add(alarmWidget);
        }
        
        public void RenderDoorStatuses()
        {
            // Destroy must run before Clear, because once the stack is cleared the old widgets can
            // no longer be reached through Children.
            DestroyDoorStatuses();
            this.DoorStatusesRealTimeStack.Children.Clear();

            // Null and empty lists are treated alike. With three door statuses, the stack is shown
            // with exactly three widgets.
            if (_viewModel.DoorStatuses == null || _viewModel.DoorStatuses.Count == 0)
            {
               this.DoorStatusesRealTimeStack.IsVisible = false;
               return;
            }

            this.DoorStatusesRealTimeStack.IsVisible = true;

            foreach (var item in _viewModel.DoorStatuses)
            {
                DoorStatusRealTimeWidget alarmWidget = new DoorStatusRealTimeWidget(item);
                this.DoorStatusesRealTimeStack.Children.Add(alarmWidget);
            }
        }
        
        public void RenderTemperatures()
        {
            if (_viewModel.Temperatures == null || _viewModel.Temperatures.Count == 0)
            {
                this.TemperatureRealTimeStack.Children.Clear();
                this.TemperatureRealTimeStack.IsVisible = false;
                return;
            }

            this.TemperatureRealTimeStack.Children.Clear();
            this.TemperatureRealTimeStack.IsVisible = true;

            foreach (var item in _viewModel.Temperatures)
            {
                TemperatureRealTimeWidget alarmWidget = new TemperatureRealTimeWidget(item);
                this.TemperatureRealTimeStack.Children.Add(alarmWidget);
            }
        }

        public void RenderStatuses()
        {
            DestroyStatuses();
            this.StatusesRealTimeStack.Children.Clear();

            if (_viewModel.Statuses == null || _viewModel.Statuses.Count == 0)
            {
                this.StatusesRealTimeStack.IsVisible = false;
                return;
            }

            this.StatusesRealTimeStack.IsVisible = true;

            foreach (var item in _viewModel.Statuses)
            {
                RealTimeStatusWidget alarmWidget = new RealTimeStatusWidget(item);
                this.StatusesRealTimeStack.Children.Add(alarmWidget);
            }
        }

        public void RenderAlarms()
        {
            DestroyAlarms();
            this.AlarmsRealTimeStack.Children.Clear();

            // Only null is checked here; the whole alarm view model goes to one widget, which then
            // handles its contents.
            if (_viewModel.AlarmsLiveViewModel == null)
            {
                this.AlarmsRealTimeStack.IsVisible = false;               
                return;
            }

            this.AlarmsRealTimeStack.IsVisible = true;
            AlarmsLiveWidget alarmWidget = new Widget.AlarmsLiveWidget(_viewModel.AlarmsLiveViewModel);
            this.AlarmsRealTimeStack.Children.Add(alarmWidget);
        }

        /// <summary>
        /// Being async void, callers cannot await it, and the widget's visibility is set only after
        /// the database lookup finishes.
        /// </summary>
        public async void RenderUpdateLog(TelemetryDeviceCore device)
        {
            EquipmentLiveViewModel vm = this.BindingContext as EquipmentLiveViewModel;
            this.ForceLogUpdate.Children.Clear();

     
            LogDownloadForceWidget widget = new LogDownloadForceWidget(
                new LogDownloadForceWidgetViewModel(vm)
                );

            this.ForceLogUpdate.Children.Add(widget);

            DeviceLog deviceLog = await App.Database.GetDeviceLog(device.idDevice);

            // Visible only when logging is enabled, a stored log exists and
            // WasSentMoreThanOneHourAgo is false; for example, a log sent two hours ago hides the
            // widget.
            vm.IsForceLogUpdateWidgetVisible = device.logEnabled && deviceLog != null && !deviceLog.WasSentMoreThanOneHourAgo();
        }

        public void RenderUpdateFirmware()
        {
            // Each call replaces the widget with a new one and a new FirmwareUpdateWidgetViewModel
            // wrapping the current view model.
            this.UpdateFirmwareStack.Children.Clear();
            FirmwareUpdateWidget widget = new FirmwareUpdateWidget(new FirmwareUpdateWidgetViewModel(_viewModel));
            this.UpdateFirmwareStack.Children.Add(widget); 
        }

        private void DestroyAlarms()
        {
            // Every child is cast to IDestroyableEntity; a child that doesn't implement it makes
            // the cast throw InvalidCastException.
            foreach(View widget in this.AlarmsRealTimeStack.Children)
            {
                ((IDestroyableEntity)widget).Destroy();
            }
        }

        private void DestroyDoorStatuses()
        {
            foreach (View widget in this.DoorStatusesRealTimeStack.Children)
            {
                ((IDestroyableEntity)widget).Destroy();
            }
        }
        
        private void DestroyStatuses()
        {
            foreach (View widget in this.StatusesRealTimeStack.Children)
            {
                ((IDestroyableEntity)widget).Destroy();
            }
        }

        private void DestroyTemperature()
        {
            foreach (View widget in this.TemperatureRealTimeStack.Children)
            {
                ((IDestroyableEntity)widget).Destroy();
            }
        }

        /// <summary>
        /// Network status, update log and firmware widgets are not touched here, and destroyed
        /// widgets stay in their stacks until the next Render call.
        /// </summary>
        public void Destroy()
        {
            DestroyTemperature();
            DestroyAlarms();
            DestroyDoorStatuses();
            DestroyStatuses();
        }

        /// <summary>
        /// Has no body; widget cleanup goes through Destroy.
        /// </summary>
        public void Dispose()
        {
           
        }
    }
}
