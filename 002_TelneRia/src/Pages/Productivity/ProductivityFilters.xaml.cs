/*
 * A collapsible productivity filter panel: the constructor binds a new view model and loads
 * equipment models, and a failed load raises OnError. A valid search collapses the panel and
 * raises OnDataInserted with the filter the view model builds, while an invalid one bounces the
 * chip group. Open and Close animate MainLayout's height, and the radio handlers keep the Sales
 * and EmptySpeed flags opposite.
 */
using Telneria.ViewModels.Productivity;
using System;
using System.Threading.Tasks;
using Syncfusion.XForms.Buttons;
using Telneria.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Productivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductivityFilters : ContentView
    {
        private readonly ProductivityFilterViewModel _model;

        public event EventHandler<ProductivityFilterEventArgs> OnDataInserted;
        public event EventHandler OnError;

        public ProductivityFilters()
        {
            _model = new ProductivityFilterViewModel();
            // The binding context is set before InitializeComponent, so the XAML elements pick up
            // this view model as soon as they are created.
            BindingContext = _model;
            InitializeComponent();
            LoadData();
        }

        /// <summary>
        /// Returns the fetch outcome: on success it selects the first category, otherwise it raises
        /// OnError instead.
        /// </summary>
        public async Task<bool> LoadData()
        {
            var result = await _model.FetchEquipmentModels();

            if (result)
            {
                CategoryPicker.SelectedIndex = 0;
            }
            else
            {
                OnError(this, EventArgs.Empty);
            }

            return result;
        }

        private void OnSearchTapped(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() =>
            {
                // If validation fails, the panel stays open and only the chip group bounces.
                if (!_model.Check())
                {
                    AnimationHelper.AppleBounce(ChipGroup, this);
                }
                else
                {
                    // Close starts before OnDataInserted is raised, so handlers run while the
                    // panel is already collapsing.
                    Close();
                    _model.CloseButtonVisible = true;
                    OnDataInserted?.Invoke(this, _model.Build());
                }
            });
        }

        private void OnChipSelectionChanged(object sender, Syncfusion.Buttons.XForms.SfChip.SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // Both ends come from the same selected Period: true asks for the start date and false
            // for the end.
            var startDate = ProductivityFilterEventArgs.GetPeriodDate(true, _model.SelectedPeriodsChip.Period);
            var endDate = ProductivityFilterEventArgs.GetPeriodDate(false, _model.SelectedPeriodsChip.Period);

            _model.DatesIntervalLabel = $"{startDate} - {endDate}";
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnButtonClicked(object sender, EventArgs args)
        {
            CommonHelper.ManageDoubleClick(() => Close());
        }

        public void Open()
        {
            IsVisible = true;

            Task.Run(() =>
            {
                // The height grows from 0 to 620 over 600 ms in 16 ms steps with cubic-out easing;
                // IsVisible is set first so the growth can be seen.
                new Animation(v => MainLayout.HeightRequest = v, 0, 620)
                    .Commit(this, "ExpandiblePanelOpeningAnimation", length: 600, easing: Easing.CubicOut, rate: 16);
            });
        }

        public void Close()
        {
            Task.Run(() =>
            {
                // Collapsing starts from the current rendered Height, so a half-open panel shrinks
                // from where it is.
                new Animation(v => MainLayout.HeightRequest = v, MainLayout.Height, 0).Commit(this, "ExpandiblePanelClosingAnimation", length: 600, easing: Easing.CubicOut, rate: 16, finished: (a, b) =>
                {
                });
            });
        }

        private void OnRadiusChanged(object sender, ValueChangedEventArgs e)
        {
            _model.RadiusDistance = $"{ProductivityFilterViewModel.CalculateRadius(e.NewValue)} {AppSettingsHelper.DistanceUnitOfMeasureText}";
        }

        private void SalesRadio_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            // Setting the two flags as complements leaves exactly one of them true after any
            // change.
            _model.SalesRadioChecked = e.IsChecked.Value;
            _model.EmptySpeedRadioChecked = !e.IsChecked.Value;
        }

        private void EmptySpeedRadio_OnStateChanged(object sender, StateChangedEventArgs e)
        {
            _model.SalesRadioChecked = !e.IsChecked.Value;
            _model.EmptySpeedRadioChecked = e.IsChecked.Value;
        }
    }
}
