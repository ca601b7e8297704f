/*
 * Lets a signed-in user change their password from a page that serves as its own ICommand behind
 * the toolbar "Change" item. The handler at Execute posts the stored token with the old and new
 * passwords as JSON to the update endpoint. Only a success status whose body is exactly "true"
 * counts: the new password is then saved to the keychain and the page is popped. Failed replies
 * and unexpected exceptions show an alert and clear all three entries. Without connectivity the
 * constructor pushes the dashboard modally and warns.
 */
namespace BrameBex
{
    using System.Windows.Input;
    using System.Threading.Tasks;

    using System.Net.Http;
    using Xamarin.Forms;
    using Utils;
    using System;
    using Microsoft.AppCenter.Analytics;
    using Newtonsoft.Json;
    using BrameBex.resx;

    public partial class ChangePassword : ContentPage, ICommand
    {
        public ChangePassword()
        {
            Util.SetCultureAndLanguage();
            InitializeComponent();
            // Setting Command to this makes the page's own CanExecute and Execute govern whether
            // the toolbar item is enabled and what it does.
            ToolbarItems.Add(new ToolbarItem { Text = "Change", Command = this, Order = ToolbarItemOrder.Primary });
            confirmPassword.Completed += confirmPasswordCompleted;
            // Change is re-checked whenever an entry changes.
            System.ComponentModel.PropertyChangedEventHandler recheckChange = (sender, e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            currentPassword.PropertyChanged += recheckChange;
            newPassword.PropertyChanged += recheckChange;
            confirmPassword.PropertyChanged += recheckChange;
            // Without connectivity the built page is covered by the dashboard.
            if (Util.IsInternetAccessAvailable() == false)
            {
                Navigation.PushModalAsync(new Dashboard());
                DisplayAlert(AppResources.Warning, AppResources.CheckConnectivityMessage, AppResources.OKText);
            }
        }

        /// <summary>
        /// A mismatch on completing the confirmation clears both the new and confirmation entries
        /// but keeps the current password. The cleared entries then make CanExecute false through
        /// the property-change handler.
        /// </summary>
        private void confirmPasswordCompleted(object sender, EventArgs e)
        {
            if (newPassword.Text != confirmPassword.Text)
            {
                DisplayAlert(AppResources.AlertText, AppResources.confirmPasswordErrorText, AppResources.OKText);
                confirmPassword.Text = "";
                newPassword.Text = "";
            }
        }

        /// <summary>
        /// Returns true only after a confirmed server success. When no token is stored it returns
        /// false with no alert. UnAuthorizedException also returns false and leaves the entries
        /// untouched, unlike the other failure paths.
        /// </summary>
        private async Task<bool> updatePassword()
        {
            try
            {
                if (Application.Current.Properties.ContainsKey(Enumerations.Properties.TokenId.ToString()))
                {
                    string tokenId = Application.Current.Properties[Enumerations.Properties.TokenId.ToString()] as string;
                    string body = JsonConvert.SerializeObject(new { tokenId = tokenId, newPassword = newPassword.Text, oldPassword = currentPassword.Text });
                    var res = await Util.getHttpClient().PostAsync(Util.updatePasswordUrl, new StringContent(body, System.Text.Encoding.UTF8, "application/json"));
                    string result = await res.Content.ReadAsStringAsync();
                    if (res.IsSuccessStatusCode)
                    {
                        // The comparison is exact and case-sensitive, so a body of "True" or a
                        // JSON-quoted "\"true\"" takes the failure branch.
                        if (result == "true")
                        {
                            await DisplayAlert(AppResources.SuccessText, AppResources.PasswordUpdateSuccessText, AppResources.OKText);
                            return true;
                        }
                        else
                        {
                            await DisplayAlert(AppResources.UnSuccessText, AppResources.PasswordUpdateFailText, AppResources.OKText);
                            currentPassword.Text = "";
                            newPassword.Text = "";
                            confirmPassword.Text = "";
                        }
                    }
                    else
                    {
                        await DisplayAlert(AppResources.UnSuccessText, AppResources.SomethingWentWrongText, AppResources.OKText);
                        currentPassword.Text = "";
                        newPassword.Text = "";
                        confirmPassword.Text = "";
                    }
                }
            }
            catch (UnAuthorizedException)
            {
                return false;
            }
            catch (Exception e)
            {
                // Only the exception message is sent to analytics.
                Analytics.TrackEvent("(Error) Change Password Failed Exception: " + e.Message);
                DisplayAlert(AppResources.ErrorText, "An unexpected error occurred, please retry your request.", AppResources.OKText);
                currentPassword.Text = "";
                newPassword.Text = "";
                confirmPassword.Text = "";
                return false;
            }
            return false;
        }

        /// <summary>
        /// For example, current "a", new "b" and confirm "b" gives true. An empty new password
        /// gives false even when the confirmation is also empty, so two blank entries can't enable
        /// Change.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return !string.IsNullOrEmpty(currentPassword.Text) && !string.IsNullOrEmpty(newPassword.Text) && newPassword.Text == confirmPassword.Text;
        }

        public async void Execute(object parameter)
        {
            // The match is tested again here because Execute can run without a preceding
            // CanExecute check.
            if (newPassword.Text == confirmPassword.Text)
            {
                if (await updatePassword())
                {
                    // The credential is stored only after the server confirms the change, so on
                    // any failure the keychain keeps the previous password.
                    KeyChain.SaveCredential(KeyChain.UserName, newPassword.Text);
                    await Navigation.PopAsync();
                }
            }
        }

        public event EventHandler CanExecuteChanged;
    }
}
