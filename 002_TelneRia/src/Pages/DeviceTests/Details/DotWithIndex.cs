using System;
using System.Collections.Generic;
using DynamicData;
using Telneria.ViewModels.EquipmentPageVM.DeviceTests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Pages.DeviceTests.Details
{
    /// <summary>
    /// Generador de los puntitos y números en los que se muestra los tiempos de funcionamiento de una simulación de pruebas de
    /// un dispositivo
    /// </summary>
    public class DotWithIndex : StackLayout
    {
        public DotWithIndex(FMDotData data)
        {
            Margin = 5;
            Children.AddRange(new List<View>
            {
                new Label
                {
                    // A 10 by 10 frame with corner radius 5 draws a round dot.
                    Text = $"{data.Index}"
                },
                new Frame
                {
                    HasShadow = false,
                    CornerRadius = 5,
                    BackgroundColor = data.DotColor,
                    HeightRequest = 10,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 10
                }
            });
        }
    }
}
