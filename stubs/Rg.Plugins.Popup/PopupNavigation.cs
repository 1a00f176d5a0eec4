// Stand-in for Rg.Plugins.Popup (not served here): the popup stack. Pushing a popup sends it
// Appearing (so its OnAppearing runs) and prints "[screen] popup: <type>"; popping or removing it
// sends Disappearing. Work runs on Xamarin.Forms' main thread once the platform has started it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        event EventHandler<Events.PopupNavigationEventArgs> Pushed;
        event EventHandler<Events.PopupNavigationEventArgs> Popped;
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> Implementation =
            new Lazy<IPopupNavigation>(() => new PopupStackNavigation(), true);

        public static IPopupNavigation Instance => Implementation.Value;
    }

    internal sealed class PopupStackNavigation : IPopupNavigation
    {
        private static readonly FieldInfo PlatformServicesField =
            typeof(Device).GetField("s_platformServices", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToList(); }
        }

        public event EventHandler<Events.PopupNavigationEventArgs> Pushed;
        public event EventHandler<Events.PopupNavigationEventArgs> Popped;

        /// <summary>
        /// The animate argument only goes into the Pushed event's arguments and no animation plays,
        /// unlike the library, which animates the popup in when animate and the page's
        /// IsAnimationEnabled are both true; popping and removing likewise pass animate only to
        /// Popped.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true) => OnMainThread(() =>
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            lock (_stack)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _stack.Add(page);
            }
            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;
            page.SendAppearing();
            Console.WriteLine($"[screen] popup: {page.GetType().FullName}");
            Pushed?.Invoke(this, new Events.PopupNavigationEventArgs(page, animate));
        });

        public Task PopAsync(bool animate = true) => OnMainThread(() =>
        {
            PopupPage page;
            lock (_stack)
            {
                if (_stack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
                page = _stack[_stack.Count - 1];
            }
            Remove(page, animate);
        });

        public Task PopAllAsync(bool animate = true) => OnMainThread(() =>
        {
            PopupPage[] pages;
            lock (_stack)
            {
                if (_stack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
                pages = _stack.AsEnumerable().Reverse().ToArray();
            }
            foreach (var page in pages) Remove(page, animate);
        });

        public Task RemovePageAsync(PopupPage page, bool animate = true) => OnMainThread(() =>
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            Remove(page, animate);
        });

        private void Remove(PopupPage page, bool animate)
        {
            lock (_stack)
            {
                if (!_stack.Remove(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            page.SendDisappearing();
            if (page.Parent is Application) page.Parent = null;
            Popped?.Invoke(this, new Events.PopupNavigationEventArgs(page, animate));
        }

        /// <summary>Runs on Xamarin.Forms' main thread once Forms.Init has set its platform services, on
        /// the caller's thread before that.</summary>
        private static Task OnMainThread(Action action)
        {
            if (PlatformServicesField?.GetValue(null) == null || !Device.IsInvokeRequired)
            {
                try
                {
                    action();
                    return Task.CompletedTask;
                }
                catch (Exception e)
                {
                    return Task.FromException(e);
                }
            }

            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Only PushPopupAsync and PopAllPopupAsync are here, unlike the library, whose class also has
    /// PopPopupAsync and RemovePopupPageAsync.
    /// </summary>
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true) =>
            PopupNavigation.Instance.PopAllAsync(animate);
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Android passes its Activity. Typed object until the Mono.Android stand-in exists.</summary>
        public static void Init(object context)
        {
            // Only sets the flag and ignores the context, unlike the library, whose Android Init
            // sets up its platform popup handling with the activity.
            IsInitialized = true;
        }

        /// <summary>The hardware back button, as the Android host calls it from OnBackPressed: with a
        /// popup open, the top popup's OnBackButtonPressed decides (false closes it) and true is returned;
        /// with none, backPressedHandler runs and false is returned.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                var top = stack[stack.Count - 1];
                if (!top.SendBackButtonPressed())
                    PopupNavigation.Instance.RemovePageAsync(top);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
