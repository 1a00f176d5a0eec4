/*
 * Xamarin.Forms view that re-raises a click from OnRetryClicked as RetryTapped, passing the view
 * itself as sender instead of the clicked control.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MissingConnectionRibbon : ContentView
    {
        public MissingConnectionRibbon()
        {
            InitializeComponent();
        }

        public event EventHandler RetryTapped;

        protected void OnRetryClicked(object sender, EventArgs e)
        {
            // Does nothing when no handler has subscribed.
            RetryTapped?.Invoke(this, e);
        }
    }
}
