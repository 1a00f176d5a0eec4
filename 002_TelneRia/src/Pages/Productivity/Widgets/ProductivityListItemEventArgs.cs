/*
 * Carries the Location of a productivity list item to event handlers; it is set once, at
 * construction.
 */
using System;
using Telneria.Models.Api.LocationsModels;

namespace Telneria.Pages.Productivity.Widgets
{
    public class ProductivityListItemEventArgs : EventArgs
    {
        public Location Location { get; }

        public ProductivityListItemEventArgs(Location location)
        {
            Location = location;
        }
    }
}
