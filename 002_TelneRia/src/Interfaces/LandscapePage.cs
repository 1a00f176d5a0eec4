/*
 * Page base class that switches the orientation service to landscape whenever the page appears and
 * back to portrait when it disappears, so subclasses are landscape only while shown.
 */
using Telneria.Services.Orientation;
using Xamarin.Forms;

namespace Telneria.Interfaces
{
    public class LandscapePage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            OrientationService.Instance().SetLandscape();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            OrientationService.Instance().SetPortrait();
        }
    }
}
