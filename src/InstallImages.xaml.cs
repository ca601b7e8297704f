/*
 * Shows the install images of one vehicle in a web view, loading a URL built from that vehicle's
 * Id and the session token stored in the application properties.
 */
using BrameBex.Models;
using Xamarin.Forms;

namespace BrameBex
{
    public partial class InstallImagesPage : ContentPage
    {
        private Vehicle currentVehicle;
        private string tokenID = Application.Current.Properties[Enumerations.Properties.TokenId.ToString ()] as string;

        public InstallImagesPage(Vehicle selectedVehcile)
        {
            InitializeComponent ();
            webView.OverrideColor = "#FFFFFF";
            Title = "Install Images";
            currentVehicle = selectedVehcile;
            // The URL takes the form base/{vehicle Id}/sessionId/{token}.
            string url = Util.getViewUnitImagesUrl + "/" + currentVehicle.Id + "/sessionId/" + tokenID;
            webView.Source = url;
        }
    }
}
