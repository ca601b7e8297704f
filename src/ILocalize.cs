/*
 * Contract for culture lookup, setting the locale, and an internet connectivity check.
 */
using System;
using System.Globalization;

namespace BrameBex
{
    public interface ILocalize
    {
        String GetCurrent();
        CultureInfo GetCurrentCultureInfo();
        void SetLocale();
		bool IsInternetConnectivity();
	}

}
