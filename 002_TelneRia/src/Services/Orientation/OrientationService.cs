/*
 * Single shared entry point for reading and forcing the screen orientation. Reading uses
 * Xamarin.Essentials' main display info. Forcing a mode is handed to the platform
 * IOrientationService implementation, which is resolved from the Xamarin.Forms DependencyService
 * when the one instance is built.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Telneria.Services.Orientation
{
    public class OrientationService
    {
        public enum DeviceOrientation
        {
            PORTRAIT,
            LANDSCAPE
        }

        private static IOrientationService _orientationService;
        /// <summary>
        /// Reports PORTRAIT whenever the display is not landscape, including when Essentials
        /// reports an unknown orientation.
        /// </summary>
        public DeviceOrientation Orientation => IsLandscape() ? DeviceOrientation.LANDSCAPE : DeviceOrientation.PORTRAIT;

        private static readonly OrientationService InternalInstance = new OrientationService();

        private OrientationService()
        {
            // The implementation is kept in a static field, so every later SetLandscape or
            // SetPortrait call uses the one resolved here.
            _orientationService = DependencyService.Get<IOrientationService>();
        }

        public static OrientationService Instance()
        {
            return InternalInstance;
        }

        public void SetLandscape()
        {
            _orientationService.SetLandscape();
        }

        public void SetPortrait()
        {
            _orientationService.SetPortrait();
        }

        public bool IsLandscape()
        {
            return DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;
        }

        public bool IsPortrait()
        {
            return DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait;
        }
    }
}
