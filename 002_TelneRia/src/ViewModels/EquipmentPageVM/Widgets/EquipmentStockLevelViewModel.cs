/*
 * Drives a stock-level widget that draws a tilted box-shaped tank from path shapes on its page and
 * fills it with liquid up to the stock fraction. A user with edit permission can then set a new
 * level. CreateWidget must run first: it scales the tank to half the page width, lays out the
 * fixed container faces and animates the liquid from empty to the stored fraction. The change
 * command opens a popup; confirming it asks a yes/no question, then sends a JSON patch and, if a
 * response comes back, animates the liquid from its current height to the new one. The shared
 * state is the three liquid fractions, where 1 means full.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Telneria.Helpers;
using Telneria.Interfaces;
using Telneria.Models.Api;
using Telneria.Models.Api.Configuration;
using Telneria.Pages.Equipment.Widget;
using Telneria.Resources;
using Telneria.Services.Data.RestApi;
using Telneria.Services.Permissions;
using Xamarin.Forms;
using static Telneria.Models.Api.JsonPatchValue;


namespace Telneria.ViewModels.EquipmentPageVM.Widgets
{
    public class EquipmentStockLevelViewModel : DeviceViewModel
    {
        /// <summary>
        /// This is the widget page whose shapes and layouts are set directly from here, not through
        /// bindings.
        /// </summary>
        private readonly EquipmentStockLevelWidget _page;
        /// <summary>
        /// stockPercent is read as a fraction (0.45 shows as 45%); stock and capacity are shown as
        /// counts.
        /// </summary>
        private readonly StockLevel _stockLevelData;
        
        public readonly string EquipmentCoreGuid;

        public EquipmentStockLevelViewModel(string equipmentGuid, StockLevel stockLevel, EquipmentStockLevelWidget page)
        {
            _page = page;
            _stockLevelData = stockLevel;
            EquipmentCoreGuid = equipmentGuid;
            ChangeCommand = new Command(PopupChangeCommandAsync);
        }

        
        private double _angle;
        private List<string> _buttonsList;
        private Command _changeCommand;
        /// <summary>
        /// This is the tilt of the tank's projected edges in degrees; CreateWidget converts it to
        /// radians.
        /// </summary>
        private readonly double _degrees = 30;
        /// <summary>
        /// _height, _marginY and _offsetY are unscaled base values that CreateWidget multiplies by
        /// scale in place. _offsetX, _shortSide and _longSide are never scaled themselves.
        /// </summary>
        private double _height = 35;
        private readonly double _longSide = 60;
        /// <summary>
        /// These are the scaled horizontal (cos) and vertical (sin) extents of the tank's two base
        /// edges, and every face is built from them.
        /// </summary>
        private double _longSideCosAngle, _longSideSinAngle;
        private double _marginY = 5;
        private readonly double _offsetX = 15;
        private double _offsetY = 30;
        private string _percentageLabel;
        private string _quantityPercentageLabel;
        private string _refreshDate;

        /// <summary>
        /// This is a quantity label computed from the requested percent; it replaces the stored
        /// stock label once _isChange is set.
        /// </summary>
        private string _quantityPercentLabelUpload = string.Empty;
        private readonly double _shortSide = 40;
        private double _shortSideCosAngle, _shortSideSinAngle;
        private string _totalQuantityLabel;
        private double _translationY, _widthContainerPlace;
        /// <summary>
        /// Counts the ticks of the refill animation; each RefillAnimation resets it to 0.
        /// </summary>
        private int _counterAnimation;
        private bool _isChange;
        private double _liquidStartPercentileDecimal;
        private double _liquidPercentileDecimal;
        private double _liquidEndPercentileDecimal;

        public string WidgetTitle => TranslationHelper.Translate("generic_estimated_stock_level").ToUpper();

        public double WidthContainerPlace
        {
            get => _widthContainerPlace;
            set => SetValue(ref _widthContainerPlace, value);
        }

        public double TranslationY
        {
            get => _translationY;
            set => SetValue(ref _translationY, value);
        }

        public Command ChangeCommand
        {
            get => _changeCommand;
            set => SetValue(ref _changeCommand, value);
        }
        
        /// <summary>
        /// Holds the requested stock percent as an invariant-culture string; ChangeAsync parses it
        /// back as a short.
        /// </summary>
        public string StockLevelRequest;

        public string PercentageLabel
        {
            get => _percentageLabel;
            set => SetValue(ref _percentageLabel, value);
        }

        public string QuantityPercentageLabel
        {
            get => _quantityPercentageLabel;
            set => SetValue(ref _quantityPercentageLabel, value);
        }

        public string TotalQuantityLabel
        {
            get => _totalQuantityLabel;
            set => SetValue(ref _totalQuantityLabel, value);
        }

        public string RefreshDate
        {
            get => _refreshDate;
            set => SetValue(ref _refreshDate, value);
        }

        public void CreateWidget()
        {
            TranslationY = 50;
            // This is half of the main page's width at the moment of the call.
            WidthContainerPlace = Application.Current.MainPage.Width / 2;

            _page.ButtonChange.IsVisible = PermissionsService.PermitsEditStockLevel;
            
            _liquidPercentileDecimal = 0;
            _angle = Math.PI * _degrees / 180;
            // scale makes the two projected base edges span 70% of WidthContainerPlace. With a
            // 400-wide page, WidthContainerPlace is 200 and cos 30° ≈ 0.866, so 0.866·40 +
            // 0.866·60 ≈ 86.6 and scale ≈ 200 / 86.6 · 0.7 ≈ 1.62. That gives a short edge ≈ 56
            // wide by 32 high, a long edge ≈ 84 by 48.5, and a total width ≈ 140.
            var scale = WidthContainerPlace / (Math.Cos(_angle) * _shortSide + Math.Cos(_angle) * _longSide) * .7;
            _shortSideCosAngle = Math.Cos(_angle) * _shortSide * scale;
            _shortSideSinAngle = Math.Sin(_angle) * _shortSide * scale;
            _longSideCosAngle = Math.Cos(_angle) * _longSide * scale;
            _longSideSinAngle = Math.Sin(_angle) * _longSide * scale;
            // These fields are scaled in place, so their values depend on how many times this
            // method has run.
            _height *= scale;
            _marginY *= scale;
            _offsetY *= scale;

            // At this point the liquid fraction is 0, so the long liquid face built here starts
            // empty.
            BackFaceLongContainerConstruction();
            BackFaceContainerConstruction();
            BottomContainerConstruction();
            FrontFaceContainerConstruction();
            FrontFaceLongContainerConstruction();
            FrontFaceLongLiquidConstruction();
            FrontFaceLongHideConstruction();
            FrontFaceHideConstruction();

            // The liquid animates from empty to the stored fraction. UpdateWidget first draws the
            // empty state, with the label at 0%, before the timer's first tick.
            _liquidStartPercentileDecimal = 0;
            _liquidEndPercentileDecimal = _stockLevelData.stockPercent;

            UpdateWidget();

            _liquidPercentileDecimal = _liquidEndPercentileDecimal;
            RefillAnimation();
        }

        private void SetDataWidget()
        {
            // The percent is truncated, not rounded: 0.457 shows as 45%.
            PercentageLabel = (int) (_liquidPercentileDecimal * 100) + "%";
            // After a confirmed change, only the quantity label is refreshed here. The capacity
            // and date labels keep their last values, and ChangeAsync sets RefreshDate itself.
            if (_isChange)
            {
                QuantityPercentageLabel = _quantityPercentLabelUpload;
                return;
            }

            QuantityPercentageLabel = " / ~" + _stockLevelData.stock + "#";

            TotalQuantityLabel = string.Format(TranslationHelper.Translate("capacity_units").ToUpper(),
                _stockLevelData.capacity + "");
            // date is parsed as a zoned timestamp; a null date shows the translated not-available
            // text.
            RefreshDate = _stockLevelData.date != null ? DateUtils.FormatDateWithTime(DateUtils.ParseZoned(_stockLevelData.date), false, true) : TranslationHelper.Translate("generic_na").ToUpper();
        }

        /// <summary>
        /// Colours the liquid on a two-step gradient: from red to the hex mid colour over 0–0.5
        /// with weight 2f, then from the mid colour to green over 0.5–1 with weight 2f − 1. For
        /// example, f = 0.75 gives weight 0.5, halfway from the mid colour to green; f = 0.25 gives
        /// halfway from red to the mid colour.
        /// </summary>
        private void SetColorLiquid()
        {
            var colorStart = Color.FromHex("#C49300");
            var colorEnd = Color.Green;
            var partialValue = 2 * _liquidPercentileDecimal - 1;
            if (!(_liquidPercentileDecimal >= 0.5))
            {
                colorStart = Color.Red;
                colorEnd = Color.FromHex("#C49300");
                partialValue = 2 * _liquidPercentileDecimal;
            }

            // Channels are mixed linearly on Xamarin's 0–1 double component values, which FromRgba
            // takes in the same range.
            var r = colorStart.R * (1 - partialValue) + colorEnd.R * partialValue;
            var g = colorStart.G * (1 - partialValue) + colorEnd.G * partialValue;
            var b = colorStart.B * (1 - partialValue) + colorEnd.B * partialValue;
            // Only the top surface's stroke is opaque; every other stroke and fill uses alpha
            // 0.55.
            _page.TopLiquidPath.Stroke = new SolidColorBrush(Color.FromRgba(r, g, b, 1));
            _page.TopLiquidPath.Fill = new SolidColorBrush(Color.FromRgba(r, g, b, 0.55));
            _page.FrontFaceLiquidPath.Stroke = new SolidColorBrush(Color.FromRgba(r, g, b, 0.55));
            _page.FrontFaceLiquidPath.Fill = new SolidColorBrush(Color.FromRgba(r, g, b, 0.55));
            _page.FrontFaceLongLiquidPath.Stroke = new SolidColorBrush(Color.FromRgba(r, g, b, 0.55));
            _page.FrontFaceLongLiquidPath.Fill = new SolidColorBrush(Color.FromRgba(r, g, b, 0.55));
        }

        /// <summary>
        /// Places the liquid's long front face so its top edge sits _height·(1 − f) below the
        /// container's top. For f = 0.25 and _height ≈ 56.6 that is a drop of ≈ 42.4, and the − 1
        /// lifts it by one unit. Its segments match the long front container face.
        /// </summary>
        private void FrontFaceLongLiquidConstruction()
        {
            _page.FrontFaceLongLiquidStackLayout.Margin = new Thickness(_offsetX + _shortSideCosAngle,
                _marginY + _height * (1 - _liquidPercentileDecimal) - 1, 0, 0);
            _page.FrontFaceLongLiquidStackLayout.HeightRequest = _height + _longSideSinAngle;
            _page.FrontFaceLongLiquidStackLayout.WidthRequest = _longSideCosAngle;
            _page.FrontFaceLongLiquidLineSegment1.Point = new Point(_longSideCosAngle, -_longSideSinAngle);
            _page.FrontFaceLongLiquidLineSegment2.Point = new Point(_longSideCosAngle, -_longSideSinAngle + _height);
            _page.FrontFaceLongLiquidLineSegment3.Point = new Point(0, _height);
        }

        /// <summary>
        /// Uses the same _height·(1 − f) drop as the long liquid face, measured from the short
        /// front container face's origin.
        /// </summary>
        private void FrontFaceLiquidConstruction()
        {
            _page.FrontFaceLiquidStackLayout.Margin = new Thickness(_offsetX,
                _offsetY - _shortSideSinAngle + _marginY + _height * (1 - _liquidPercentileDecimal) - 1, 0, 0);
            _page.FrontFaceLiquidStackLayout.HeightRequest = _height + _shortSideSinAngle;
            _page.FrontFaceLiquidStackLayout.WidthRequest = _shortSideCosAngle;
            _page.FrontFaceLiquidLineSegment1.Point = new Point(0, _height);
            _page.FrontFaceLiquidLineSegment2.Point = new Point(_shortSideCosAngle, _height + _shortSideSinAngle);
            _page.FrontFaceLiquidLineSegment3.Point = new Point(_shortSideCosAngle, _shortSideSinAngle);
        }

        /// <summary>
        /// The liquid's top surface spans both projected edges and drops by _height·(1 − f). Unlike
        /// the front liquid faces, it has no − 1 and no _offsetY term.
        /// </summary>
        private void TopLiquidConstruction()
        {
            _page.TopLiquidStackLayout.Margin = new Thickness(_offsetX,
                -_shortSideSinAngle + _marginY + _height * (1 - _liquidPercentileDecimal), 0, 0);
            _page.TopLiquidStackLayout.HeightRequest = _shortSideSinAngle + _longSideSinAngle;
            _page.TopLiquidStackLayout.WidthRequest = _shortSideCosAngle + _longSideCosAngle;
            _page.TopLiquidLineSegment1.Point = new Point(_longSideCosAngle, -_longSideSinAngle);
            _page.TopLiquidLineSegment2.Point =
                new Point(_longSideCosAngle + _shortSideCosAngle, -_longSideSinAngle + _shortSideSinAngle);
            _page.TopLiquidLineSegment3.Point = new Point(_shortSideCosAngle, _shortSideSinAngle);
        }

        /// <summary>
        /// The container faces take their points only from the scaled geometry, so they are laid
        /// out once in CreateWidget and never follow the fill level.
        /// </summary>
        private void FrontFaceContainerConstruction()
        {
            _page.FrontFaceContainerStackLayout.Margin =
                new Thickness(_offsetX, _offsetY - _shortSideSinAngle + _marginY, 0, 0);
            _page.FrontFaceContainerLineSegment1.Point = new Point(0, _height);
            _page.FrontFaceContainerLineSegment2.Point = new Point(_shortSideCosAngle, _height + _shortSideSinAngle);
            _page.FrontFaceContainerLineSegment3.Point = new Point(_shortSideCosAngle, _shortSideSinAngle);
        }

        private void FrontFaceLongContainerConstruction()
        {
            _page.FrontFaceLongContainerStackLayout.Margin = new Thickness(_offsetX + _shortSideCosAngle, _marginY, 0, 0);
            _page.FrontFaceLongContainerStackLayout.HeightRequest = _height + _longSideSinAngle;
            _page.FrontFaceLongContainerLineSegment1.Point = new Point(_longSideCosAngle, -_longSideSinAngle);
            _page.FrontFaceLongContainerLineSegment2.Point = new Point(_longSideCosAngle, -_longSideSinAngle + _height);
            _page.FrontFaceLongContainerLineSegment3.Point = new Point(0, _height);
        }

        /// <summary>
        /// The back short face is shifted right by the long edge's width and up by its height,
        /// which puts it at the far end of the long edge.
        /// </summary>
        private void BackFaceContainerConstruction()
        {
            _page.BackFaceContainerStackLayout.Margin = new Thickness(
                _offsetX + _longSideCosAngle, _offsetY - _shortSideSinAngle + _marginY - _longSideSinAngle, 0, 0);
            _page.BackFaceContainerLineSegment1.Point = new Point(0, _height);
            _page.BackFaceContainerLineSegment2.Point = new Point(_shortSideCosAngle, _height + _shortSideSinAngle);
            _page.BackFaceContainerLineSegment3.Point = new Point(_shortSideCosAngle, _shortSideSinAngle);
        }

        private void BackFaceLongContainerConstruction()
        {
            _page.BackFaceLongContainerStackLayout.Margin =
                new Thickness(_offsetX, -_shortSideSinAngle + _marginY, 0, 0);
            _page.BackFaceLongContainerStackLayout.HeightRequest = _height + _longSideSinAngle;
            _page.BackFaceLongContainerLineSegment1.Point = new Point(_longSideCosAngle, -_longSideSinAngle);
            _page.BackFaceLongContainerLineSegment2.Point = new Point(_longSideCosAngle, -_longSideSinAngle + _height);
            _page.BackFaceLongContainerLineSegment3.Point = new Point(0, _height);
        }

        /// <summary>
        /// The bottom sits one _height below the top outline, exactly where the liquid's top
        /// surface lies at f = 0.
        /// </summary>
        private void BottomContainerConstruction()
        {
            _page.BottomFaceContainerStackLayout.Margin = new Thickness(_offsetX,
                -_shortSideSinAngle + _marginY + _height, 0, 0);
            _page.BottomFaceContainerStackLayout.HeightRequest = _shortSideSinAngle + _longSideSinAngle;
            _page.BottomFaceContainerStackLayout.WidthRequest = _shortSideCosAngle + _longSideCosAngle;
            _page.BottomFaceContainerLineSegment1.Point = new Point(_longSideCosAngle, -_longSideSinAngle);
            _page.BottomFaceContainerLineSegment2.Point =
                new Point(_longSideCosAngle + _shortSideCosAngle, -_longSideSinAngle + _shortSideSinAngle);
            _page.BottomFaceContainerLineSegment3.Point = new Point(_shortSideCosAngle, _shortSideSinAngle);
        }

        /// <summary>
        /// The Hide shapes repeat the front faces one full _height lower, where the liquid faces
        /// end up at f = 0. The long one starts one unit further left and is two units wider.
        /// </summary>
        private void FrontFaceLongHideConstruction()
        {
            _page.FrontFaceLongHideStackLayout.Margin =
                new Thickness(_offsetX + _shortSideCosAngle - 1, _marginY + _height, 0, 0);
            _page.FrontFaceLongHideStackLayout.HeightRequest = _height + _longSideSinAngle;
            _page.FrontFaceLongHideLineSegment1.Point = new Point(_longSideCosAngle + 2, -_longSideSinAngle);
            _page.FrontFaceLongHideLineSegment2.Point = new Point(_longSideCosAngle + 2, -_longSideSinAngle + _height);
            _page.FrontFaceLongHideLineSegment3.Point = new Point(0, _height);
        }

        private void FrontFaceHideConstruction()
        {
            _page.FrontFaceHideStackLayout.Margin =
                new Thickness(_offsetX, _offsetY - _shortSideSinAngle + _marginY + _height, 0, 0);
            _page.FrontFaceHideLineSegment1.Point = new Point(0, _height);
            _page.FrontFaceHideLineSegment2.Point = new Point(_shortSideCosAngle, _height + _shortSideSinAngle);
            _page.FrontFaceHideLineSegment3.Point = new Point(_shortSideCosAngle, _shortSideSinAngle);
        }

        /// <summary>
        /// Each use of the command builds a new popup for the stored capacity. Back closes that
        /// popup, and Confirm goes to OnPopUpConfirmation.
        /// </summary>
        private async void PopupChangeCommandAsync()
        {
           var popUp = new EquipmentStockLevelPopUp(_stockLevelData.capacity);
            popUp.Back += (_, _) => App.NavigationService.PopPopup();
            popUp.Confirm += OnPopUpConfirmation;
            await App.NavigationService.PushPopup(popUp);
        }

        /// <summary>
        /// The popup stays open until the yes/no alert is answered, and is popped afterwards for
        /// either answer. For example, capacity 2000 with stockPercent 37 gives StockLevelRequest
        /// "37" and the label " / ~740#".
        /// </summary>
        private async void OnPopUpConfirmation(object s, (double, double) data)
        {
            var (feedbackPercent, stockPercent) = data;
            StockLevelRequest = stockPercent.ToString(CultureInfo.InvariantCulture);
            // stockPercent is a whole percent, as the patch sends it (stockPercent / 100).
            _quantityPercentLabelUpload = " / ~" + ((int) (_stockLevelData.capacity * stockPercent / 100)) +
                                          "#";
            await PushPopupAsync(feedbackPercent, stockPercent);
            await App.NavigationService.PopPopup();
        }

        /// <summary>
        /// On yes, _isChange is set before the request is sent, and nothing here clears it, so
        /// SetDataWidget shows the requested quantity from then on. On no, nothing is sent.
        /// </summary>
        private async Task PushPopupAsync(double feedbackPercent, double stockPercent)
        {
            var message =
                string.Format(TranslationHelper.Translate("set_current_stock_level_request"), StockLevelRequest);
            var confirmation = await App.NavigationService.GetCurrentPage().DisplayAlert(TranslationHelper.Translate("generic_set_current_stock_level"), message,
                TranslationHelper.Translate("generic_yes").ToInvarianTitleCase(),
                TranslationHelper.Translate("generic_no").ToInvarianTitleCase());
            
            if (confirmation)
            {
                _isChange = true;
                ChangeAsync(feedbackPercent, stockPercent);
            }
        }

        /// <summary>
        /// A non-null Response counts as success. The new fraction comes from StockLevelRequest,
        /// which short.Parse reads only as a whole number: "37" gives 0.37. The liquid then
        /// animates from its current fraction to that value, and the local clock becomes the
        /// refresh date.
        /// </summary>
        private async Task ChangeAsync(double feedbackPercent, double stockPercent)
        {
            var patch = GetPatch(feedbackPercent, stockPercent);

            var result = await ApiRepository.UpdateStockLevelData(EquipmentCoreGuid, patch);
            _page.SetCurrentLevelStockActivityIndicator.IsVisible = true;
            if (result.Response != null)
            {
                _page.SetCurrentLevelStockActivityIndicator.IsVisible = false;
                _liquidStartPercentileDecimal = _liquidPercentileDecimal;
                _liquidPercentileDecimal = short.Parse(StockLevelRequest) / 100d;
                _liquidEndPercentileDecimal = _liquidPercentileDecimal;
                RefillAnimation();
                RefreshDate = DateUtils.FormatDateWithTime(DateTime.Now, false, true);
            }
            else
            {
                _page.SetCurrentLevelStockActivityIndicator.IsVisible = false;
            }
        }

        /// <summary>
        /// Both values are whole percents, sent as fractions of 1.
        /// </summary>
        private JsonPatch GetPatch(double feedbackPercent, double stockPercent) => new JsonPatch()
        {
            list = new List<JsonPatchValue>()
            {
                new JsonPatchValue(OpType.REPLACE, "/stockPercent", stockPercent / 100),
                new JsonPatchValue(OpType.REPLACE, "/stockFeedbackPercent", feedbackPercent / 100)
            }
        };

        
        /// <summary>
        /// Redraws the labels, the liquid faces and the colour from the current fraction; every
        /// animation tick calls this.
        /// </summary>
        private void UpdateWidget()
        {
            SetDataWidget();
            FrontFaceLongLiquidConstruction();
            FrontFaceLiquidConstruction();
            TopLiquidConstruction();
            SetColorLiquid();
        }

        /// <summary>
        /// Steps 40 times at 0.05 s, about 2 s in all, blending start and end linearly: tick k sets
        /// f = k/40·end + (40 − k)/40·start. For example, start 0.2, end 0.6 and k = 10 give
        /// 0.25·0.6 + 0.75·0.2 = 0.3. On tick 41 the callback returns false, which stops the timer.
        /// </summary>
        private void RefillAnimation()
        {
            _counterAnimation = 0;
            const double maxCounterAnimation = 40;
            Device.StartTimer(TimeSpan.FromSeconds(.05), () =>
            {
                _counterAnimation++;
                if (_counterAnimation <= maxCounterAnimation)
                {
                    _liquidPercentileDecimal = _counterAnimation / maxCounterAnimation * _liquidEndPercentileDecimal + (maxCounterAnimation - _counterAnimation) / maxCounterAnimation * _liquidStartPercentileDecimal;
                    UpdateWidget();
                }
                else
                {
                    return false;
                }

                return true;
            });
        }
    }
}
