using System;
using Telneria.ViewModels;
using Xamarin.Forms;

namespace Telneria.Pages.Equipment.Widget.EquipmentPhoto
{
    /// <summary>
    /// The content of the dialog shown when the phone is far from the registered position of the
    /// equipment's location: two texts, a map, and what each of the three options does.
    /// </summary>
    public class AnomalousLocationDialogViewModel : BaseViewModel
    {
        public AnomalousLocationDialogViewModel(string text1, string text2, ImageSource mapSource,
                                                string opt1, Action opt1Callback,
                                                string opt2, Action opt2Callback,
                                                Action opt3Callback)
        {
            Text1 = text1;
            Text2 = text2;
            MapSource = mapSource;
            Opt1 = opt1;
            Opt2 = opt2;
            _opt1Callback = opt1Callback;
            _opt2Callback = opt2Callback;
            _opt3Callback = opt3Callback;
        }

        private readonly Action _opt1Callback;
        private readonly Action _opt2Callback;
        private readonly Action _opt3Callback;

        public string Text1 { get; }

        public string Text2 { get; }

        public ImageSource MapSource { get; }

        public string Opt1 { get; }

        public string Opt2 { get; }

        /// <summary>
        /// The first option (e.g. move the location to my position).
        /// </summary>
        public void Opt1Callback()
        {
            _opt1Callback?.Invoke();
        }

        /// <summary>
        /// The second option (e.g. keep the registered position).
        /// </summary>
        public void Opt2Callback()
        {
            _opt2Callback?.Invoke();
        }

        /// <summary>
        /// Ignore: close without changing anything.
        /// </summary>
        public void Opt3Callback()
        {
            _opt3Callback?.Invoke();
        }
    }
}
