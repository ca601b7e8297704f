/*
 * Covers sign-in, session expiry and the registration page through the AppTest helpers. A
 * successful sign-in lands on the Dashboard and stores the token and permissions as strings in
 * Application.Current.Properties, which the tests read through Property. A refused or expired
 * session removes them again. The register test switches language and takes its expected labels
 * from AppResources for the Spanish culture rather than from literal text.
 */
using System.Globalization;
using System.Linq;
using BrameBex.Host;
using BrameBex.resx;
using Xamarin.Forms;
using Xunit;

namespace BrameBex.Tests
{
    public class SignInTests : AppTest
    {
        [Fact]
        public void SignInStoresTheSessionAndTheNextStartFillsTheSavedUser()
        {
            SignIn();
            Assert.IsType<Dashboard>(Platform.Invoke(() => Application.Current.MainPage));
            Assert.NotEmpty((string)Property("TokenId"));
            Assert.Equal("true", Property(Permission.CanListVehicles.ToString()));
            Assert.Equal("true", Property(Permission.CanDeleteInstallImages.ToString()));
            Assert.Equal("false", Property("IsAnonymous"));
            Assert.NotNull(Find("TRUCK-101"));

            // The entries are emptied before the restart, so any values found afterwards can only
            // come from the saved user.
            Platform.Invoke(() =>
            {
                AppLaunch.Instance.FindByName<Entry>("usernameEntry").Text = "";
                AppLaunch.Instance.FindByName<Entry>("passwordEntry").Text = "";
            });
            Platform.StartApp();
            // The default SignIn credentials, installer and install123, were saved by the sign-in
            // above.
            Assert.Equal("installer", Named<Entry>("usernameEntry").Text);
            Assert.Equal("install123", Named<Entry>("passwordEntry").Text);
        }

        [Fact]
        public void AnEmptyFieldOrRefusedCredentialsKeepTheSignInPage()
        {
            Platform.Invoke(() => AppLaunch.Instance.FindByName<Entry>("passwordEntry").Text = "");
            // An empty password raises the empty-credentials alert, and a wrong one raises the
            // invalid-credentials alert, stays on AppLaunch and stores no token.
            SignIn("installer", "");
            Assert.Equal(AppResources.EmptyCredentialsText, LastAlert);

            SignIn("installer", "wrong");
            Assert.Equal(AppResources.InvalidCredentialsText, LastAlert);
            Assert.IsType<AppLaunch>(Shown);
            Assert.Null(Property("TokenId"));
        }

        [Fact]
        public void ARefusedSessionReturnsToSignInWithTheTimeoutMessage()
        {
            SignIn();
            // A token the service refuses makes the refresh fail. The app must return to
            // AppLaunch, show the timeout alert and clear both the token and the permissions.
            Platform.Invoke(() => Application.Current.Properties["TokenId"] = "expired");
            Platform.Refresh();

            Assert.IsType<AppLaunch>(Shown);
            Assert.Equal(AppResources.SessionTimeOutText, LastAlert);
            Assert.Null(Property("TokenId"));
            Assert.Null(Property(Permission.CanUnlink.ToString()));
        }

        [Fact]
        public void RegisterRelabelsInSpanishAndShowsTheTerms()
        {
            Tap(AppResources.RegisterText);
            Assert.IsType<Register>(Shown);

            // Choosing Spanish relabels the open page at once, and the language button then shows
            // the new choice.
            Tap("English-US");
            Tap("Spanish");
            var spanish = new CultureInfo("es");
            Assert.Equal(AppResources.ResourceManager.GetString("BackButton", spanish), Named<Button>("BackButton").Text);
            Assert.Equal(AppResources.ResourceManager.GetString("UsernamePlaceholder", spanish), Named<Entry>("usernameEntry").Placeholder);
            Assert.Equal("Spanish", Platform.Invoke(() => Platform.FindAll<Button>(Named<StackLayout>("drpButton")).Single().Text));

            Tap(AppResources.ResourceManager.GetString("ZennetiaTermsAndCondition", spanish));
            Assert.IsType<TermsAndConditions>(Shown);
            Assert.NotNull(Find(AppResources.ResourceManager.GetString("TermsAndConditionsText", spanish)));
            Tap(AppResources.ResourceManager.GetString("BackButton", spanish));
            Assert.IsType<Register>(Shown);

            // The Spanish culture persists after going back, so AppLaunch's placeholder is in
            // Spanish too.
            Platform.Tap(Named<Button>("BackButton"));
            Assert.IsType<AppLaunch>(Shown);
            Assert.Equal(AppResources.ResourceManager.GetString("UsernamePlaceholder", spanish), Named<Entry>("usernameEntry").Placeholder);
        }
    }
}
