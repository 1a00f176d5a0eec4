/*
 * Shows one device input taken from a DataSource as a Xamarin.Forms view, binding its own Name,
 * Description and IsConfigured properties to the XAML. The constructor copies the source name into
 * Name and binds the view to itself. Callers then supply callbacks through
 * SetConfigureButtonAction and SetConfigured, and the click handlers pass them through
 * CommonHelper.ManageDoubleClick. A button pressed before its callback is set does nothing.
 */
using Telneria.Helpers;
using Telneria.Models.Api.Configuration;
using Telneria.ViewModels.AssociationProcess.SC4Direct;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInputTmp : ContentView
    {
        /// <summary>
        /// Starts false and, in this class, becomes true only in SetConfigured.
        /// </summary>
        public static readonly BindableProperty IsConfiguredProperty =
               BindableProperty.Create("IsConfigured", typeof(bool), typeof(DeviceInputTmp), false, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        public static readonly BindableProperty NameProperty =
               BindableProperty.Create("Name", typeof(string), typeof(DeviceInputTmp), string.Empty, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        public static readonly BindableProperty DescriptionProperty =
               BindableProperty.Create("Description", typeof(string), typeof(DeviceInputTmp), string.Empty, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        private Action onConfigureButtonClicked { get; set; }
        private Action onModifyButtonClicked { get; set; }
        private Action onDeleteButtonClicked { get; set; }
        private DataSource dataSource;

        public bool IsConfigured { get => (bool)GetValue(IsConfiguredProperty); set => SetValue(IsConfiguredProperty, value); }

        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
        /// <summary>
        /// The setter also copies dataSource.name into the bindable Name, so a null DataSource
        /// throws here.
        /// </summary>
        private DataSource Source { get => dataSource; set { this.dataSource = value; Name = dataSource.name; } }

        public DeviceInputTmp(DataSource ds)
        {
            // Source and IsConfigured are set before InitializeComponent loads the XAML, so its
            // bindings start from the final values.
            this.Source = ds;
            this.IsConfigured = false;
            this.BindingContext = this;
            InitializeComponent();
        }

        internal void SetConfigured(InputSelectionStepResult result, Action onModifyButtonClicked, Action onDeleteButtonClicked)
        {
            this.IsConfigured = true;
            // The translated format gets the device model name, then a space and the diagnostic
            // type name are appended; for type name "B" the text ends in " B".
            this.Description = string.Format(TranslationHelper.Translate("geneirc_measuring2"), result.DeviceModel.name) + " " + result.DiagnosticType.name;
            this.onModifyButtonClicked = onModifyButtonClicked;
            this.onDeleteButtonClicked = onDeleteButtonClicked;
        }

        internal void SetConfigureButtonAction(Action onConfigureButtonClicked)
        {
            this.onConfigureButtonClicked = onConfigureButtonClicked;
        }

        void OnConfigureButtonClicked(object sender, EventArgs e)
        {
            // The null-conditional Invoke makes a click before SetConfigureButtonAction a no-op.
            CommonHelper.ManageDoubleClick(() => { this.onConfigureButtonClicked?.Invoke(); });
        }

        void OnModifyButtonClicked(object sender, EventArgs e)
        {
            // Both modify and delete callbacks come only from SetConfigured.
            CommonHelper.ManageDoubleClick(() => { this.onModifyButtonClicked?.Invoke(); });
        }

        void OnDeleteButtonClicked(object sender, EventArgs e)
        {
            CommonHelper.ManageDoubleClick(() => { this.onDeleteButtonClicked?.Invoke(); });
        }
    }
}
