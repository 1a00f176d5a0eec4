using System;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Main.Flyout
{
    /// <summary>
    /// An entry of the main menu: its page (shown as the menu's detail) or, for an entry that
    /// opens no page, its action.
    /// </summary>
    public class FlyoutMenuItem : BaseViewModel
    {
        private string _dotText;

        public FlyoutMenuItem(string title, string iconSource, Func<Page> createPage = null, Action action = null)
        {
            Title = title;
            IconSource = iconSource;
            CreatePage = createPage;
            Action = action;
        }

        public string Title { get; }

        public ImageSource IconSource { get; }

        public Func<Page> CreatePage { get; }

        public Action Action { get; }

        /// <summary>The badge: empty for none.</summary>
        public string DotText
        {
            get => _dotText;
            set => SetValue(ref _dotText, value);
        }
    }

    /// <summary>What the menu asks of the page that holds it.</summary>
    public interface IFlyoutMenuMask
    {
        void SetDetail(NavigationPage page);

        void Hide();
    }
}
