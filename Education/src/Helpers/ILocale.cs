/*
 * Lets callers read the current culture and set a new one.
 */
using System.Globalization;

namespace Education.Helpers
{
	public interface ILocale
	{
		CultureInfo GetCurrentCultureInfo();
		void SetLocale(CultureInfo ci);
	}
}
