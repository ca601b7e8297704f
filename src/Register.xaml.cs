/*
 * Builds the registration page with a language picker made in code: a button showing the current
 * language inside a horizontal stack, plus a list of "English-US" and "Spanish". The list is added
 * to the layout on the first button click and toggles visibility after that. Tapping a language
 * stores it in Application.Current.Properties under Selectedlanguage and reapplies the culture. It
 * then re-reads every localized string into the page's controls. Other handlers open the terms
 * modally and pop the page.
 */
using System;

using Xamarin.Forms;

namespace BrameBex
{
    public partial class Register : ContentPage
    {
        private ListView listView;
        private Controls.CustomButton button;
        private StackLayout stack;
        public Register()
        {
            // These controls are built before InitializeComponent and are never part of the XAML
            // tree until added to drpButton.
            listView = new ListView { RowHeight = 40, WidthRequest = 120 };
            button = new Controls.CustomButton { Text = "English-US", TextColor = Color.FromHex("000000"), HeightRequest = 22, WidthRequest = 94, FontSize = 12, BackgroundColor = Color.FromHex("BDBDBD") };
            stack = new StackLayout { Orientation = StackOrientation.Horizontal, HeightRequest = 24, WidthRequest = 120, Spacing = -14 };
            // The culture is applied before any resx string below is read.
            Util.SetCultureAndLanguage ();
            InitializeComponent();


            if (Device.OS == TargetPlatform.iOS)
            {
                headerLayout.Padding = new Thickness(10, 0, 0, 0);
            }
            if (Device.OS == TargetPlatform.Android)
            {
                // On Android the header is shifted left by a negative padding of 20.
                headerLayout.Padding = new Thickness(-20, 0, 0 ,0);
            }

            BackButton.Text = resx.AppResources.BackButton;
            usernameEntry.Placeholder = resx.AppResources.UsernamePlaceholder;
            passwordEntry.Placeholder = resx.AppResources.PasswordPlaceholder;
            mobile.Placeholder = resx.AppResources.ModelPlaceholder;
            needToLogin.Text = resx.AppResources.NeedToLoginText;
            registerButton.Text = resx.AppResources.RegisterText;
            signInAgreementLabel.Text = resx.AppResources.SignInAggrement;
            termsAndConditionLabel.Text = resx.AppResources.ZennetiaTermsAndCondition;
            languageDropdown.Text = resx.AppResources.DropdownLanguage;

            if (Application.Current.Properties.ContainsKey(Enumerations.Properties.Selectedlanguage.ToString()))
            {
                // The stored value is cast with `as`, so a non-string value would leave the button
                // text null.
                var selectedLanguage = Application.Current.Properties[Enumerations.Properties.Selectedlanguage.ToString()] as string;
                button.Text = selectedLanguage;
            }
            else
            {
                button.Text = "English-US";
            }



            // The list starts hidden and is added to the layout only on the first click.
            listView.IsVisible = false;

            stack.Children.Add(button);

            button.Clicked += showLanguagemenu;

            drpButton.Children.Add(stack);



           }

        /// <summary>
        /// Each click resets the items and toggles visibility. The Contains check adds the list and
        /// subscribes ItemTapped only once, so a tap is handled once.
        /// </summary>
        void showLanguagemenu(object sender, EventArgs args) {
            listView.ItemsSource = new string[] { "English-US", "Spanish" };
            listView.IsVisible = !listView.IsVisible;
            if (!drpButton.Children.Contains(listView)) {
                listView.ItemTapped += onSelectedLanguage;
                drpButton.Children.Add(listView);
            }
        }

        /// <summary>
        /// This toggles visibility and resets items but never adds the list to drpButton or
        /// subscribes ItemTapped.
        /// </summary>
        void select_Language(object sender, EventArgs args) {
            listView.IsVisible = !listView.IsVisible;
            listView.ItemsSource = new string[] { "English-US", "Spanish" };
        }

        protected override void OnDisappearing ()
        {
            base.OnDisappearing ();
        }

        public void onSelectedLanguage(object o, ItemTappedEventArgs e) {
            // The tapped item's text becomes the stored language key that the constructor reads
            // back.
            Application.Current.Properties[Enumerations.Properties.Selectedlanguage.ToString()] = e.Item.ToString();
            // The culture must be reapplied before the strings below are re-read, or they keep the
            // previous language.
            Util.SetCultureAndLanguage ();

            BackButton.Text = resx.AppResources.BackButton;
            usernameEntry.Placeholder = resx.AppResources.UsernamePlaceholder;
            passwordEntry.Placeholder = resx.AppResources.PasswordPlaceholder;
            mobile.Placeholder = resx.AppResources.ModelPlaceholder;
            needToLogin.Text = resx.AppResources.NeedToLoginText;
            registerButton.Text = resx.AppResources.RegisterText;
            signInAgreementLabel.Text = resx.AppResources.SignInAggrement;
            termsAndConditionLabel.Text = resx.AppResources.ZennetiaTermsAndCondition;
            languageDropdown.Text = resx.AppResources.DropdownLanguage;

            if (Application.Current.Properties.ContainsKey(Enumerations.Properties.Selectedlanguage.ToString()))
            {
                var selectedLanguage = Application.Current.Properties[Enumerations.Properties.Selectedlanguage.ToString()] as string;
                button.Text = selectedLanguage;
            }
            else
            {
                button.Text = "English-US";
            }


            // The button finally shows the tapped item, or "" if it is null, whatever the block
            // above set.
            button.Text = e.Item?.ToString() ?? "";
            listView.IsVisible = false;
        }

        public async void showTermsAndConditions (object sender, EventArgs args)
        {
            await Navigation.PushModalAsync (new TermsAndConditions ());
        }

        async void BackButton_Clicked(object sender, EventArgs args) {
            // Pops whichever modal page is on top of the stack.
            await Navigation.PopModalAsync ();
        }

        /// <summary>
        /// Same toggle as select_Language, without adding the list to the layout.
        /// </summary>
        void openlangDrp(object sender, EventArgs args) {
            listView.IsVisible = !listView.IsVisible;
            listView.ItemsSource = new string[] { "English-US", "Spanish" };
        }
    }
}
