namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection {
    using System;
    using System.Reactive.Disposables;
    using System.Timers;
    using System.Threading.Tasks;
    using Telneria.Converters;
    using Telneria.Interfaces;
    using Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection;
    using Syncfusion.DataSource.Extensions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class ConfigurableParametersWidget : ContentView, IReloadable {
        
        private readonly ConfigurableParametersViewModel _model;
        
        public ConfigurableParametersWidget(CompositeDisposable compositeDisposable, string equipmentGuid) {
            BindingContext = _model = new ConfigurableParametersViewModel(equipmentGuid);
            // Same pattern as the alarm widget: a 10 s reload owned by the composite, with Elapsed
            // on a thread-pool thread.
            var timer = new Timer(10000);
            timer.Elapsed += async (_, _) => { await Reload(); };
            compositeDisposable.Add(timer);
            
            try
            {
                timer.Start();
            }
            catch (ObjectDisposedException)
            {
                // When the composite is already disposed, the widget returns before
                // InitializeComponent, so its XAML content is never built.
                return;
            }
            
            // Must come before Begin, because Reload uses SetPointWidget, which the XAML creates.
            InitializeComponent();
            Begin();
        }

        private async void Begin()
        {
            await Reload();
        }

        public async Task<bool> Reload()
        {
            var (success, result) = await _model.FetchSection();

            if (!success || result == null)
            {
                _model.SetError();
                return false;
            }

            // Only the item with the fixed set-point guid is used; every other item in the result
            // is ignored.
            var setPointSection = System.Linq.Enumerable.FirstOrDefault(result, e => e.Guid == ConfigurableParametersViewModel.SetPointGuid);
            _model.HasSetPoint = setPointSection != null;

            // Visibility is set on the main thread, because Reload also runs from the timer's
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                SetPointWidget.IsVisible = _model.HasSetPoint;
            });

            if (setPointSection != null)
            {
                SetPointWidget.LoadSection(setPointSection);
            }
            
            _model.SetSuccess();
            return true;
        }

        /// <summary>
        /// Wired in XAML. The set-point widget raises it to ask for a fresh load.
        /// </summary>
        private async void SetPointWidget_OnOnReload(object sender, EventArgs e)
        {
            await Reload();
        }
    }
}
