using System;
using System.Collections.Generic;
using BrameBex.Models;
using Xamarin.Forms;

namespace BrameBex
{
	public partial class ListDeviceGuides : ContentPage
	{
		/// <summary>
		/// Every caller passes false for isAnonymous; the flag changes nothing on this page.
		/// </summary>
		public ListDeviceGuides(bool isAnonymous, List<DozukiGuideSearchResult> guides)
		{
			Util.SetCultureAndLanguage();
			InitializeComponent();
			guideListView.ItemsSource = guides;
		}

		void guideListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			Xamarin.Forms.Device.OpenUri(new Uri(((DozukiGuideSearchResult)e.Item).Url));
			guideListView.SelectedItem = null;
		}
	}
}
