/*
 * Adds a Refresh method that reloads subscriptions through the inherited GetSubscriptionsList
 * loader.
 */
using System;
using Telneria.Models;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Settings.User.Subscriptions
{
    public class ActiveSubscriptionsSettingsViewModel : SubscriptionsViewModel
    {
        /// <summary>
        /// Returns void, so callers cannot await the reload or see when it finishes.
        /// </summary>
        public async void Refresh()
        {
            await GetSubscriptionsList();
        }
    }
}
