using System.Globalization;

namespace torronia.Toolkit.Localization;

/// <summary>
/// Looks up localized resources for <see cref="LocalizationService"/>; the caller of the library
/// hands in its implementation.
/// </summary>
public interface ILocalizationProvider
{
	object GetString(string resourceKey, CultureInfo culture, CultureInfo fallbackCulture, object defaultValue);
}
