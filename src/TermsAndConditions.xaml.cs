/*
 * A terms page shown modally; its back button closes it by popping the modal.
 */
using System;
using Xamarin.Forms;

namespace BrameBex
{
	public partial class TermsAndConditions : ContentPage
	{
		public TermsAndConditions()
		{
			Util.SetCultureAndLanguage();
			InitializeComponent();
		}

		async void backButton_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopModalAsync();
		}
	}
}
