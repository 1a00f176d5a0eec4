/*
 * Toggles full-screen mode on a content page per platform. Turning it on hides the navigation bar,
 * then adds top padding of half the status bar height on Android or enables the safe area on iOS.
 * Turning it off restores the bar and, on iOS only, disables the safe area; Android padding that
 * was added is left in place.
 */
using Telneria.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;

namespace Telneria.Helpers
{
    public static class ContentPageHelper
    {
        /// <summary>
        /// Reads the status bar height from the IStatusBar dependency service and adds half of it
        /// to the top padding. On iOS it only logs a warning and still adds the padding.
        /// </summary>
        private static void AddNotchPadding(Page page)
        {
            if(Device.RuntimePlatform == $"{Device.iOS}") 
            {
                Log.Warning("Style", "Calling AddNotchPadding on platform IOS, please use: iOsSpecific:Page.UseSafeArea=\"true\" in your xaml instead");
            }
            var pagePadding = page.Padding;
            // Padding is a struct, so it is copied, changed and assigned back; each call adds
            // another half height on top of any earlier one.
            pagePadding.Top += DependencyService.Get<IStatusBar>().GetHeight() / 2;
            page.Padding = pagePadding;
        }
        
        public static void SetFullScreenMode(this ContentPage page, bool value)
        {
            if (value)
            {
                Xamarin.Forms.NavigationPage.SetHasNavigationBar(page, false);

                if (Device.RuntimePlatform == $"{Device.Android}")
                {
                    AddNotchPadding(page);
                }
                else if (Device.RuntimePlatform == $"{Device.iOS}")
                {
                    page.On<iOS>().SetUseSafeArea(true);
                }
            }
            else
            {
                Xamarin.Forms.NavigationPage.SetHasNavigationBar(page, true);
                if (Device.RuntimePlatform == $"{Device.iOS}")
                {
                    page.On<iOS>().SetUseSafeArea(false);
                }
            }
        }
    }
}
