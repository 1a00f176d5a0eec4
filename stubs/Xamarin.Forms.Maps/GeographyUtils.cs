// Stand-in for Xamarin.Forms.Maps' GeographyUtils (the package is not served here).
using System;

namespace Xamarin.Forms.Maps
{
    public static class GeographyUtils
    {
        public static double ToRadians(this double degrees) => degrees * Math.PI / 180.0;
    }
}
