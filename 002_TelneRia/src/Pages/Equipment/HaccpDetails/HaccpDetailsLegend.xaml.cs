/*
 * Builds a temperature colour legend from one configuration passed to the constructor. Build runs
 * once, colouring fixed squares and filling a four-row grid: one column per colder colour, pairing
 * colder and hotter swatches with their threshold labels.
 */
using System;
using System.Linq;
using static Telneria.Models.Api.Haccp.HaccpReport;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.Equipment.HaccpDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HaccpDetailsLegend : ContentView
    {
        private readonly SingleConfiguration _configuration;

        /// <summary>
        /// InitializeComponent must run before Build, because Build writes to the named XAML
        /// elements it creates.
        /// </summary>
        public HaccpDetailsLegend(SingleConfiguration configuration)
        {
            InitializeComponent();
            _configuration = configuration;
            Build();
        }

        private void Build()
        {
            InRangeSquare.BackgroundColor = Color.FromHex(_configuration.inRangeColour);

            // The colder colours are shown in reverse order. A reversed copy is used so the shared
            // configuration list keeps its order for every Build call and other readers.
            var colderColours = Enumerable.Reverse(_configuration.colderColours).ToList();

            // The rows hold, in order, the colder swatches, colder labels, hotter swatches and
            // hotter labels.
            HotNColdGrid.RowDefinitions.Add(new RowDefinition {Height = 25});
            HotNColdGrid.RowDefinitions.Add(new RowDefinition {Height = 25});
            HotNColdGrid.RowDefinitions.Add(new RowDefinition {Height = 25});
            HotNColdGrid.RowDefinitions.Add(new RowDefinition {Height = 25});
            // The colder colour count sets the column count for both scales, so hotterColours
            // needs at least that many entries. Each steps list should hold one fewer entry than
            // there are colours; fewer than that makes an index go negative.
            for (var i = 0; i < _configuration.colderColours.Count; i++)
            {
                HotNColdGrid.Children.Add(
                    new AbsoluteLayout
                    {
                        BackgroundColor = Color.FromHex(colderColours[i]),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    }, i, 0);
                // With colderSteps [2, 5] and three colours, the columns read 5, 2, "<2".
                HotNColdGrid.Children.Add(
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        Style = (Style) Styles.GeneralDevicesStyle.SharedInstance["ContentStyle"],
                        Text = i != _configuration.colderSteps.Count
                            ? _configuration.colderSteps[_configuration.colderSteps.Count - 1 - i].ToString()
                            : "<" + _configuration.colderSteps[0]
                    }, i, 1);

                HotNColdGrid.Children.Add(
                    new AbsoluteLayout
                    {
                        BackgroundColor = Color.FromHex(_configuration.hotterColours[i]),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    }, i, 2);
                // Hotter labels run forward: with hotterSteps [8, 12] and three columns, they read
                // 8, 12, ">12".
                HotNColdGrid.Children.Add(
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        Style = (Style) Styles.GeneralDevicesStyle.SharedInstance["ContentStyle"],
                        Text = i != _configuration.hotterSteps.Count
                            ? _configuration.hotterSteps[i].ToString()
                            : ">" + _configuration.hotterSteps[i - 1]
                    }, i, 3);
            }

            DefrostSquare.BackgroundColor = Color.FromHex(_configuration.defrostOnColour);
            MissingSquare.BackgroundColor = Color.FromHex(_configuration.missingColour);
            OffSquare.BackgroundColor = Color.FromHex(_configuration.switchOnColour);
        }
    }
}
