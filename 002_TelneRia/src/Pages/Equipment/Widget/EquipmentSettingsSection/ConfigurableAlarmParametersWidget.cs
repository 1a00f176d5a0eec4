/*
 * Shows the alarm parameters of one equipment as a column of item views and keeps them current.
 * The view model fetches the section, and Reload hands the items to the main thread. There Show
 * updates the view already kept for each item guid, or builds one through Create according to the
 * item's layout. A timer reruns Reload every 10 seconds, Begin runs the first load at once, and
 * each created view is also handed Reload. The card's visibility follows the view model's
 * HasProperty.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Timers;
using Telneria.Interfaces;
using Telneria.Models.Api.EquipmentModels.EquipmentSections;
using Telneria.Pages.Equipment.Widget.EquipmentSettingsSection.DefaultLayouts;
using Telneria.ViewModels.EquipmentPageVM.Widgets.EquipmentSettingsSection;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget.EquipmentSettingsSection
{
    /// <summary>
    /// The alarm parameters the server exposes for an equipment (a server-driven section): one
    /// item view per parameter, chosen by the item's layout, reloaded every 10 seconds.
    /// </summary>
    public class ConfigurableAlarmParametersWidget : ContentView, IReloadable
    {
        private readonly ConfigurableAlarmParametersViewModel _model;
        private readonly StackLayout _items = new StackLayout();
        /// <summary>
        /// Keyed by item guid, so a reload with the same guids updates the existing views instead
        /// of adding duplicates; it and _items are changed only inside Show, on the main thread.
        /// </summary>
        private readonly Dictionary<string, ISectionWidget> _widgets = new Dictionary<string, ISectionWidget>();

        public ConfigurableAlarmParametersWidget(CompositeDisposable compositeDisposable, string equipmentGuid)
        {
            BindingContext = _model = new ConfigurableAlarmParametersViewModel(equipmentGuid);
            this.SetBinding(IsVisibleProperty, nameof(ConfigurableAlarmParametersViewModel.HasProperty));
            Content = new Frame { Margin = new Thickness(10, 5), Content = _items };

            // System.Timers.Timer raises Elapsed on a pool thread, which is why Reload switches to
            // the main thread before it touches any view.
            var timer = new Timer(10000);
            timer.Elapsed += async (_, _) => { await Reload(); };
            // Disposing the caller's CompositeDisposable disposes the timer and stops the reloads;
            // if that composite is already disposed, Add disposes the timer at once and Start then
            // throws.
            compositeDisposable.Add(timer);
            try
            {
                timer.Start();
            }
            catch (ObjectDisposedException)
            {
                return;
            }

            Begin();
        }

        /// <summary>
        /// The item views shown, by item guid.
        /// </summary>
        public IReadOnlyDictionary<string, ISectionWidget> Widgets => _widgets;

        private async void Begin()
        {
            await Reload();
        }

        /// <summary>
        /// Returns false and sets the error state when the fetch fails or yields no list; on
        /// success the views are updated before the success state is set.
        /// </summary>
        public async Task<bool> Reload()
        {
            var (success, items) = await _model.FetchSection();
            if (!success || items == null)
            {
                _model.SetError();
                return false;
            }

            // Awaited, so the success state and the true result come only after every item has
            // been shown.
            await Device.InvokeOnMainThreadAsync(() => Show(items));
            _model.SetSuccess();
            return true;
        }

        /// <summary>
        /// Updates the item views already shown and adds one for each new item whose layout has a
        /// view; items of other layouts are skipped.
        /// </summary>
        private void Show(List<SectionItem> items)
        {
            foreach (var item in items)
            {
                // An item that is already shown only receives its new data, and its view stays
                // where it is.
                if (_widgets.TryGetValue(item.Guid, out var existing))
                {
                    existing.LoadSection(item);
                    continue;
                }

                var widget = Create(item);
                if (widget == null)
                {
                    // Layouts without a view are skipped again on every reload, because nothing is
                    // stored for their guid.
                    continue;
                }

                widget.LoadSection(item);
                _widgets.Add(item.Guid, widget);
                // Appended after the views already shown, so the column keeps the order in which
                // the guids were first seen.
                _items.Children.Add((View)widget);
            }
        }

        /// <summary>
        /// Maps an item's layout to its default view, passing Reload along; any other layout gives
        /// null, which Show treats as a skip.
        /// </summary>
        private ISectionWidget Create(SectionItem item)
        {
            switch (item.GetLayout())
            {
                case SectionItem.LayoutType.SINGLE_ELEMENT:
                    return new DefaultSingleElement(item, Reload);
                case SectionItem.LayoutType.MIN_MAX:
                    return new DefaultMinMax(item, Reload);
                case SectionItem.LayoutType.GENERIC_ARRAY:
                    return new DefaultGenericArray(item, Reload);
                default:
                    return null;
            }
        }
    }
}
