/*
 * Tests the HACCP screens through the shared app fixture. The recap of the beer tap's probes is
 * reached from the operations menu, then a configuration is edited or deleted. The 24-hour widget
 * on the data tab opens the report table, whose Excel and PDF export is read back from disk.
 * Private page fields are reached by reflection, and handlers are invoked by name through
 * AppFixture.Tap. Results are checked against the server store's haccpConfigurations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Telneria.Pages.Equipment;
using Telneria.Pages.Equipment.HaccpConfiguration;
using Telneria.Pages.Equipment.HaccpDetails;
using Telneria.Pages.Equipment.Settings.Haccp;
using Telneria.Pages.Equipment.Tabs;
using Telneria.Pages.Equipment.Widget.HaccpWidgets;
using Telneria.Pages.Equipment.Widget.OperationsWidget;
using Telneria.Helpers;
using Telneria.Server;
using Telneria.ViewModels.EquipmentPageVM.Haccp;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Telneria.Tests
{
    /// <summary>Area J: HACCP configuration, its 24-hour widget, the report table and its export.</summary>
    [Collection("App")]
    public class HaccpTests
    {
        /// <summary>
        /// Keys of the equipment and of its cabinet probe's diagnostic type, used to find and
        /// compare configurations.
        /// </summary>
        private const string BeerTap = "40000000-0000-4000-8000-000000000001",
            Cabinet = "e0000000-0000-4000-8000-000000000001";

        private readonly AppFixture _app;

        public HaccpTests(AppFixture app)
        {
            _app = app;
        }

        private Store Store => _app.Server.Store;

        /// <summary>
        /// Returns the beer tap's configuration for the given probe, or null once none is stored,
        /// which is what the delete test waits for.
        /// </summary>
        private System.Text.Json.Nodes.JsonObject Configuration(string probe) => Store.FindBy("haccpConfigurations",
            c => Store.Str(c, "equipmentGuid") == BeerTap && Store.Str(c, "targetDiagnosticType") == probe);

        /// <summary>The recap of the beer tap's probes, from the operations of its Tools tab.</summary>
        private async Task<HaccpRecapPageViewModel> Recap()
        {
            var page = await _app.Open();
            await AppFixture.Widget<EquipmentOperationsWidget>(page.FindByName<EquipmentToolsTab>("ToolsPage"));
            await AppFixture.Choose(page, "HACCP configuration");
            var recap = (HaccpRecapPageViewModel)(await AppFixture.Shown<HaccpConfigurationRecapPage>()).BindingContext;
            // The recap is ready once it holds exactly one probe.
            await AppFixture.Until(() => recap.Infos.Count == 1);
            return recap;
        }

        /// <summary>
        /// Sends the recap info as event args to the named handler of whatever page is currently
        /// shown.
        /// </summary>
        private static Task RecapTap(string handler, HaccpRecapInfo info) =>
            AppFixture.Tap(Screen.CurrentPage, handler, new HaccpRecapEventArgs { Info = info });

        /// <summary>
        /// Reads a private instance field by reflection. A wrong name makes GetField return null,
        /// so GetValue then throws a NullReferenceException.
        /// </summary>
        private static T Field<T>(Page page, string name) =>
            (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(page);

        // J62
        [Fact]
        public async Task TheRecapListsEachProbeAndAConfigurationIsDeleted() => await _app.Keeping(new[] { "haccpConfigurations" }, async () =>
        {
            var recap = await Recap();
            Assert.Equal((Cabinet, "Beverages"), (recap.Infos[0].DiagnosticType.guid, recap.Infos[0].Configuration.productCategory.name));

            await RecapTap("OnDeleteTapped", recap.Infos[0]);
            // The recap keeps the probe's entry but clears its configuration, while the store
            // loses the record.
            await AppFixture.Until(() => Configuration(Cabinet) == null && recap.Infos.Single().Configuration == null);
        });

        // J63
        [Fact]
        public async Task AProbesThresholdsAreConfiguredOnceTheMinimumIsBelowTheMaximum() => await _app.Keeping(new[] { "haccpConfigurations" }, async () =>
        {
            var recap = await Recap();
            await RecapTap("OnEditTapped", recap.Infos.Single());
            var page = await AppFixture.Shown<HaccpConfigurationPage>();
            var form = (HaccpConfigurationViewModel)page.BindingContext;
            // Content types arrive asynchronously; more than one is needed to switch category.
            await AppFixture.Until(() => form.ContentTypes?.Count > 1 && !form.IsLoading);
            Assert.Superset(new HashSet<string> { "Cabinet temperature of Beer tap Duomo", "STORAGE TEMPERATURE THRESHOLDS",
                "The minimum temperature must be lower than the maximum" }, AppFixture.Texts(page).ToHashSet());
            Assert.Equal(new[] { "Min (°C)", "Max (°C)" }, AppFixture.Look(() => AppFixture.Find<SfTextInputLayout>(page).Select(l => l.Hint).ToArray()));

            // Choosing a category fills in its default thresholds, asserted as 2 and 8 on the next
            // line.
            await AppFixture.OnMain(() => Field<Picker>(page, "ContentTypePicker").SelectedIndex = form.ContentTypes.FindIndex(c => c.name == "Beer"));
            Assert.Equal((2, 8), (form.MinTemp, form.MaxTemp));
            var min = Field<Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox>(page, "MinTempEntry");
            // A minimum of 9 is above the maximum of 8, which shows the bounds warning.
            await AppFixture.OnMain(() => min.Value = 9.0);
            Assert.True(Field<Label>(page, "BoundsWarnLabel").IsVisible);
            await AppFixture.Tap(page, "OnSavedButtonClicked");
            // The save was refused: the stored category is still the original one.
            Assert.Equal("Beverages", Store.Str(Configuration(Cabinet)["productCategory"] as System.Text.Json.Nodes.JsonObject, "name"));

            await AppFixture.OnMain(() => min.Value = 3.0);
            // A minimum of 3 is below 8, so the warning clears and the save goes through,
            // returning to the recap.
            Assert.False(form.BoundsWarn);
            await AppFixture.Tap(page, "OnSavedButtonClicked");
            await AppFixture.Shown<HaccpConfigurationRecapPage>();
            var saved = Configuration(Cabinet);
            Assert.Equal(("Beer", 3.0, 8.0), (Store.Str(saved["productCategory"] as System.Text.Json.Nodes.JsonObject, "name"),
                saved["minTemperature"]!.GetValue<double>(), saved["maxTemperature"]!.GetValue<double>()));
        });

        // J63: a saved category the model no longer offers leaves the form to choose another.
        [Fact]
        public async Task AConfigurationWhoseCategoryIsNoLongerOfferedOpens() => await _app.Keeping(new[] { Store.ContentTypes }, async () =>
        {
            // Removes a content type from the store before the recap and form load.
            Store.Remove(Store.ContentTypes, "ec000000-0000-4000-8000-000000000001");
            var recap = await Recap();
            await RecapTap("OnEditTapped", recap.Infos.Single());
            var form = (HaccpConfigurationViewModel)(await AppFixture.Shown<HaccpConfigurationPage>()).BindingContext;
            // The form still loads successfully and offers at least one category.
            await AppFixture.Until(() => form.ContentTypes?.Count > 0 && form.IsSuccess);
        });

        /// <summary>The cabinet probe's HACCP widget on the beer tap's data tab.</summary>
        private async Task<HaccpWidgetViewModel> Widget()
        {
            var page = await _app.Open();
            var widget = (HaccpWidgetViewModel)(await AppFixture.Widget<HaccpWidget>(page.FindByName<EquipmentDataTab>("DataPage"))).BindingContext;
            // The widget is ready only once its HACCP data has loaded.
            await AppFixture.Until(() => widget.HasHaccpData);
            return widget;
        }

        // J64
        [Fact]
        public async Task TheWidgetSharesOutTheLast24Hours()
        {
            var widget = await Widget();

            Assert.Equal(Cabinet, widget.DiagnosticType.guid);
            // The four buckets cover the whole day, compared after rounding to one decimal place.
            Assert.Equal(24, widget.InRangeHours + widget.ColdHours + widget.HotHours + widget.EmptyHours, 1);
            Assert.True(widget.InRangePercentage > 0);
        }

        /// <summary>The report table, from the widget.</summary>
        private async Task<HaccpDetailsPage> Report()
        {
            var widget = await Widget();
            // Waits past the double-tap window before tapping the widget.
            await Task.Delay(600);
            await AppFixture.OnMain(() => widget.TappedCommand.Execute(null));
            var page = await AppFixture.Shown<HaccpDetailsPage>();
            var report = (HaccpDetailsViewModel)page.BindingContext;
            await AppFixture.Until(() => report.Records.Count > 0 && !report.IsLoading);
            return page;
        }

        // J65
        [Fact]
        public async Task TheReportTableGoesFromHoursToDays()
        {
            var page = await Report();
            var report = (HaccpDetailsViewModel)page.BindingContext;
            // The table starts at hourly granularity; its row count is kept to compare with the
            // daily view.
            Assert.Equal(DateUtils.TimeGranularity.HOURLY, report.SelectedTimeGranularity.Key);
            var hours = report.Records.Count;
            Assert.Superset(new HashSet<string> { "Beverages thresholds", "Range: 0°C to 6°C", "Average", "Min", "Max", "Export to Excel" }, AppFixture.Texts(page).ToHashSet());

            await AppFixture.OnMain(() => page.FindByName<Picker>("TimePicker").SelectedItem =
                report.TimeGranularities.Single(g => g.Key == DateUtils.TimeGranularity.DAILY));
            // Daily records are fewer than hourly ones for the same span.
            await AppFixture.Until(() => report.Records.Count > 0 && report.Records.Count < hours && !report.IsLoading);
            // The first header label names the row unit of the table.
            Assert.Equal("DAY", Field<Grid>(page, "TableHeaderGrid").Children.OfType<Label>().First().Text);
        }

        // J66
        [Fact]
        public async Task TheReportIsExportedToExcelAndShownAsPdf()
        {
            var page = await Report();
            // The export button sits inside a private panel field.
            var export = Field<Telneria.GraphicElements.ExpandableBottomPanelButton>(page, "_btn").Button;

            await AppFixture.OnMain(() => export.OnTap(export, EventArgs.Empty));
            var pdf = (ViewModels.PdfViewModel)(await AppFixture.Shown<PdfView>()).BindingContext;

            // The Excel file is written next to the PDF under the same name.
            var excel = Path.ChangeExtension(pdf.FilePath, ".xlsx");
            using (var workbook = new ClosedXML.Excel.XLWorkbook(excel))
            {
                Assert.Equal("Beer tap Duomo", workbook.Worksheet(1).Cell(1, 1).GetString());
                // The third row of the first column holds the category and its range.
                Assert.Equal("Beverages Range: 0°C to 6°C", workbook.Worksheet(1).Cell(3, 1).GetString());
            }
            // A real PDF file starts with the bytes %PDF.
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(pdf.FilePath), 0, 4));
        }
    }
}
