/*
 * Builds the whole sign-up page in code: a root layout with a right-swipe back gesture holds a
 * scroll view of cards for user data, login data, device data, notifications and agreements, then
 * an info frame and a confirm button. Inputs, checkboxes, the country picker, visibility and
 * button commands are bound by string property paths to the page's BindingContext, so a renamed
 * view-model property breaks only at run time. Small static helpers translate keys, read
 * application resources and build the repeated cards, titles, entries and checkboxes. Tap and
 * click handlers pass navigation to App.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telneria.Helpers;
using Telneria.Services.Events;
using Telneria.Components;
using Telneria.Templates;
using Syncfusion.XForms.ComboBox;

using Telneria.ViewModels.SignUp;

namespace Telneria.Pages.SignUp
{
    public partial class SignUpPage : ContentPage
    {
        ScrollView ScrollViewItem;
        StackLayout MainStackLayout;
        Label LblRegistrationDescription;
        Button btnQRCode;
        CheckBox checkBoxEnableAppNotifications;
        CheckBox checkBoxEnableEmailAlarmNotification;
        CheckBox checkBoxPrivacyPolicyAgreeDescription;
        CheckBox checkBoxTermsOfUseAgreeDescription;
        Button btnConfirm;

        /// <summary>
        /// The order of the Children.Add calls sets the top-to-bottom order on screen. Content is
        /// assigned only at the end, once the tree is complete.
        /// </summary>
        void InitializeComponent()
        {
            Title = Translate("generic_user_registration_title");
            BackgroundColor = Color.WhiteSmoke;

            var rootLayout = new StackLayout { Margin = new Thickness(20, 10, 20, 10) };
            var swipeBack = new SwipeGestureRecognizer { Direction = SwipeDirection.Right, Threshold = 10 };
            swipeBack.SetBinding(SwipeGestureRecognizer.CommandProperty, "SignUpBackCommand");
            rootLayout.GestureRecognizers.Add(swipeBack);

            ScrollViewItem = new ScrollView { VerticalScrollBarVisibility = ScrollBarVisibility.Never };
            MainStackLayout = new StackLayout();

            LblRegistrationDescription = new Label
            {
                Text = Translate("generic_user_registration_description"),
                Margin = new Thickness(20, 15, 20, 15),
                Style = (Style)Resource("SubtitleStyle")
            };
            MainStackLayout.Children.Add(LblRegistrationDescription);

            // User information
            var userLayout = CreateCardLayout();
            userLayout.Children.Add(CreateTitle("generic_user_informations", "ic_user_information"));
            var emailEntry = CreateEntry("generic_email_all_caps", "Email", "EmailError", "HasEmailError");
            emailEntry.EntryDescriptionText = Translate("generic_email_should_be_personal");
            userLayout.Children.Add(emailEntry);
            userLayout.Children.Add(CreateEntry("generic_name", "Name", "NameError", "HasNameError"));
            userLayout.Children.Add(CreateEntry("generic_surname", "Surname", "SurnameError", "HasSurnameError"));
            userLayout.Children.Add(CreateEntry("generic_company_name", "CompanyName", "CompanyNameError", "HasCompanyNameError"));

            var countryLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            var countryLabel = new Label
            {
                Text = Translate("generic_country"),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Resource("Accent"),
                Margin = new Thickness(0, 0, 0, -8),
                FontSize = 14,
                Style = (Style)Resource("ContentStyle")
            };
            countryLayout.Children.Add(countryLabel);
            var pickerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Resource("StackLayoutStyle"),
                Padding = new Thickness(5, 0, 0, 0)
            };
            var countryPicker = new Picker
            {
                HeightRequest = 42,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            countryPicker.SetBinding(Picker.ItemsSourceProperty, "CountriesList");
            countryPicker.SetBinding(Picker.SelectedItemProperty, "SelectedCountry");
            pickerLayout.Children.Add(countryPicker);
            countryLayout.Children.Add(pickerLayout);
            userLayout.Children.Add(countryLayout);
            MainStackLayout.Children.Add(CreateCard(userLayout));

            // Login data
            var loginLayout = CreateCardLayout();
            loginLayout.Children.Add(CreateTitle("generic_login_data", "ic_generic_change_your_password"));
            loginLayout.Children.Add(CreateEntry("generic_username_all_caps", "Username", "UsernameError", "HasUsernameError"));
            loginLayout.Children.Add(CreateEntry("activity_vebox_login_pw_text", "Password", "PasswordError", "HasPasswordError", true));
            loginLayout.Children.Add(CreateEntry("generic_repeat_password_all_caps", "PasswordRepeat", "PasswordRepeatError", "HasPasswordRepeatError", true));
            MainStackLayout.Children.Add(CreateCard(loginLayout));

            // Device information
            var deviceLayout = CreateCardLayout();
            deviceLayout.Children.Add(CreateTitle("generic_telemetry_device_informations", "ic_telemetry_device_information"));
            var qrLayout = new StackLayout();
            btnQRCode = new Button
            {
                Text = Translate("generic_scan_qr_code"),
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                WidthRequest = 240,
                TextColor = Color.White,
                Style = (Style)Resource("ButtonStyle"),
                Margin = new Thickness(0, 30, 0, 30)
            };
            btnQRCode.SetBinding(Button.CommandProperty, "QRCodeCommand");
            btnQRCode.Clicked += btnScan_Clicked;
            qrLayout.Children.Add(btnQRCode);
            deviceLayout.Children.Add(qrLayout);
            deviceLayout.Children.Add(CreateEntry("generic_device_serial_number", "SerialNumberDevice", "SerialNumberError", "HasSerialNumberError"));
            deviceLayout.Children.Add(CreateEntry("generic_unlock_pin", "PinUnlock", "PinUnlockError", "HasPinUnlockError"));
            var moreDevicesLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var moreDevicesLabel = CreateContentLabel("generic_register_more_devices_description");
            moreDevicesLabel.Margin = new Thickness(4, 15, 4, 5);
            moreDevicesLayout.Children.Add(moreDevicesLabel);
            deviceLayout.Children.Add(moreDevicesLayout);
            MainStackLayout.Children.Add(CreateCard(deviceLayout));

            // Notifications
            var notificationsLayout = CreateCardLayout();
            notificationsLayout.Children.Add(CreateTitle("generic_notifications", "ic_notification"));
            var disclaimerLabel = CreateContentLabel("push_notification_disclaimer");
            disclaimerLabel.Margin = new Thickness(4, 5, 4, 0);
            notificationsLayout.Children.Add(disclaimerLabel);

            var pushLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
            var pushRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0)
            };
            checkBoxEnableAppNotifications = CreateCheckBox("IsPushNotificationEnabled");
            pushRow.Children.Add(checkBoxEnableAppNotifications);
            var pushLabel = CreateContentLabel("generic_enable_push_notifications");
            pushLabel.VerticalOptions = LayoutOptions.Center;
            pushRow.Children.Add(pushLabel);
            pushLayout.Children.Add(pushRow);

            var warningLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 0, 0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            warningLayout.SetBinding(IsVisibleProperty, "IsNotificationsWarningVisible");
            warningLayout.Children.Add(new Image
            {
                HeightRequest = 30,
                Source = "ic_alert",
                VerticalOptions = LayoutOptions.Center
            });
            var warningLabel = new Label
            {
                Style = (Style)Resource("ContentStyle"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            warningLabel.SetBinding(Label.TextProperty, "IOSNotificationsWarning");
            warningLayout.Children.Add(warningLabel);
            pushLayout.Children.Add(warningLayout);
            notificationsLayout.Children.Add(pushLayout);

            var emailRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Spacing = 0
            };
            checkBoxEnableEmailAlarmNotification = CreateCheckBox("IsEmailNotificationEnabled");
            emailRow.Children.Add(checkBoxEnableEmailAlarmNotification);
            var emailLabel = CreateContentLabel("enable_email_notifications_no_string");
            emailLabel.VerticalOptions = LayoutOptions.Center;
            emailRow.Children.Add(emailLabel);
            notificationsLayout.Children.Add(emailRow);
            MainStackLayout.Children.Add(CreateCard(notificationsLayout));

            // Agreements
            var agreementsLayout = CreateCardLayout();
            agreementsLayout.Children.Add(CreateTitle("generic_agreements", "ic_agreements"));

            var privacyRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            checkBoxPrivacyPolicyAgreeDescription = CreateCheckBox("IsCheckedBoxPrivacyPolicyAgreeDescription");
            privacyRow.Children.Add(checkBoxPrivacyPolicyAgreeDescription);
            privacyRow.Children.Add(CreateAgreementLabel("privacy_policy_agree_description", OnPrivacyPolicyTapped));
            agreementsLayout.Children.Add(privacyRow);

            var termsRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, -12, 0, -6)
            };
            checkBoxTermsOfUseAgreeDescription = CreateCheckBox("IsCheckedBoxTermsOfUseAgreeDescription");
            termsRow.Children.Add(checkBoxTermsOfUseAgreeDescription);
            termsRow.Children.Add(CreateAgreementLabel("terms_of_use_agree_description", OnTermsOfServiceTapped));
            agreementsLayout.Children.Add(termsRow);
            MainStackLayout.Children.Add(CreateCard(agreementsLayout));

            var infoFrame = new OutputErrorFrame();
            infoFrame.SetBinding(IsVisibleProperty, "HasInfo");
            infoFrame.SetBinding(OutputErrorFrame.ErrorTextProperty, "Info");
            MainStackLayout.Children.Add(infoFrame);

            var buttonsLayout = new FlexLayout
            {
                Direction = FlexDirection.Column,
                JustifyContent = FlexJustify.SpaceEvenly,
                AlignItems = FlexAlignItems.End
            };
            var confirmLayout = new StackLayout { Margin = new Thickness(-30, 15, 0, 0) };
            btnConfirm = new Button
            {
                Text = Translate("generic_confirm"),
                HeightRequest = 40,
                WidthRequest = 120,
                Style = (Style)Resource("ButtonStyle")
            };
            btnConfirm.SetBinding(Button.CommandProperty, "SignUpAccountCommand");
            confirmLayout.Children.Add(btnConfirm);
            buttonsLayout.Children.Add(confirmLayout);
            MainStackLayout.Children.Add(buttonsLayout);

            ScrollViewItem.Content = MainStackLayout;
            rootLayout.Children.Add(ScrollViewItem);
            Content = rootLayout;
        }

        static string Translate(string key)
        {
            // ProvideValue gets a null service provider, so TranslationHelper must not need one
            // here. Its result is cast straight to string.
            return (string)((IMarkupExtension)new TranslationHelper { Text = key }).ProvideValue(null);
        }

        static object Resource(string key)
        {
            // Application.Current must already be set when the page is built, because every style,
            // colour and card lookup goes through here.
            return Application.Current.Resources[key];
        }

        static Frame CreateCard(StackLayout content)
        {
            return new Frame
            {
                Style = (Style)Resource("BaseCardView"),
                Content = content
            };
        }

        static StackLayout CreateCardLayout()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 0, 0, 0)
            };
        }

        static LabelTitle CreateTitle(string key, string imageName)
        {
            return new LabelTitle
            {
                Text = Translate(key),
                ImageName = imageName
            };
        }

        static EntryWithError CreateEntry(string titleKey, string textPath, string errorPath, string hasErrorPath, bool isPassword = false)
        {
            var entry = new EntryWithError { TitleText = Translate(titleKey) };
            entry.SetBinding(EntryWithError.EntryTextProperty, textPath);
            entry.SetBinding(EntryWithError.ErrorTextProperty, errorPath);
            // Password masking is set as a fixed value, unlike the other three properties, which
            // follow the view model.
            if (isPassword)
                entry.SetValue(EntryWithError.IsPasswordProperty, true);
            entry.SetBinding(EntryWithError.IsErrorVisibleProperty, hasErrorPath);
            return entry;
        }

        static Label CreateContentLabel(string key)
        {
            return new Label
            {
                Text = Translate(key),
                Style = (Style)Resource("ContentStyle")
            };
        }

        static CheckBox CreateCheckBox(string isCheckedPath)
        {
            var checkBox = new CheckBox { Color = (Color)Resource("DorreviaGrey") };
            checkBox.SetBinding(CheckBox.IsCheckedProperty, isCheckedPath);
            return checkBox;
        }

        static Label CreateAgreementLabel(string key, EventHandler tapped)
        {
            var label = new Label
            {
                Text = Translate(key),
                VerticalOptions = LayoutOptions.Center,
                TextDecorations = TextDecorations.Underline,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Resource("ContentStyle")
            };
            var tap = new TapGestureRecognizer();
            // The caller's handler runs on every tap of the label. Tapping the label does not
            // toggle the checkbox beside it.
            tap.Tapped += tapped;
            label.GestureRecognizers.Add(tap);
            return label;
        }

        #region AC-354: Terms of Use checkbox
        void OnPrivacyPolicyTapped(object sender, EventArgs e)
        {
            App.GoToPrivacyPolicy();
        }

        void OnTermsOfServiceTapped(object sender, EventArgs e)
        {
            App.GoToTermsOfService();
        }

        #endregion

        #region AC-1020: Qr code functionality
        /// <summary>
        /// The same button also has QRCodeCommand bound, so one click runs that command and also
        /// calls App.GoToQR.
        /// </summary>
        void btnScan_Clicked(object sender, System.EventArgs e)
        {
            App.GoToQR();
        }
        #endregion
    }
}
