/*
 * Displays one alarm configuration entry bound to its view model and passes edit taps to the view
 * model's OnEdit.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telneria.ViewModels;
using Telneria.Helpers;


namespace Telneria.Pages.Equipment.Settings.Alarms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmItem : ContentView
    {


        private bool ClickLocked = false;


        public AlarmItem(AlarmConfigurationItemViewModel viewModel)
        {

            // Edit_Clicked casts this BindingContext back to the view model to call OnEdit.
            BindingContext = viewModel;
            InitializeComponent();
        }


        private void Edit_Clicked(object sender, EventArgs e)
        {

            CommonHelper.ManageDoubleClick(() => {

                // The flag skips a tap that arrives while an earlier OnEdit call is still running.
                if (ClickLocked) return;

                ClickLocked = true;

                (this.BindingContext as AlarmConfigurationItemViewModel).OnEdit();

                ClickLocked = false;

            });
   

        }


    }
}
