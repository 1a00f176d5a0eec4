/*
 * Title view holding two bindable string properties behind CLR wrappers; the Text wrapper stores
 * its value uppercased, while ImageName stores values unchanged.
 */
using System;
using xct =Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telneria.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelTitle : ContentView
    {
        public LabelTitle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both properties default to an empty string, so the getters return "" rather than null
        /// until a value is set.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(String),
            declaringType: typeof(EntryWithError),
            defaultValue: string.Empty);

        public static readonly BindableProperty EntryDescriptionTextProperty = BindableProperty.Create(
            propertyName: "ImageName",
            returnType: typeof(String),
            declaringType: typeof(EntryWithError),
            defaultValue: string.Empty);

        public string Text
        {
            get { return (String)GetValue(TitleProperty); }
            // Uppercasing happens only in this setter, so values written directly with
            // SetValue(TitleProperty, ...) keep their case; a null value throws
            // NullReferenceException from ToUpper.
            set { SetValue(TitleProperty, value.ToUpper()); }
        }       
        public string ImageName
        {
            get { return (String)GetValue(EntryDescriptionTextProperty); }
            set { SetValue(EntryDescriptionTextProperty, value); }
        }
    }
}
