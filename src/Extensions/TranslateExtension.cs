/*
 * XAML markup extension that looks up its Text key in the app's embedded string resources and
 * returns the localized text. On iOS and Android the culture comes from the platform ILocalize
 * service. Elsewhere ci stays null, so ResourceManager uses the current UI culture.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrameBex.Extensions
{
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		readonly CultureInfo ci;
		const string ResourceId = "BrameBex.resx.AppResources";

		public TranslateExtension()
		{
			if (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
			{
				ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
			}
		}

		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			// A null key yields an empty string rather than a lookup.
			if (Text == null)
				return "";

			ResourceManager resourceManager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
			var translation = resourceManager.GetString(Text, ci);

			if (translation == null)
			{
				translation = Text; // HACK: returns the key, which GETS DISPLAYED TO THE USER
			}

			return translation;
		}
	}
}
