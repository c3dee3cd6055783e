/*
 * A shared, lazily created service holds a current culture, a fallback culture and a localization
 * provider, and Localize asks that provider for a resource string under both cultures, falling
 * back to a caller-supplied default. Changing the culture, fallback culture or provider raises
 * CultureChanged so listeners can re-read their localized text. When no culture or fallback is
 * set, each getter reports the thread's CultureInfo.CurrentCulture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace torronia.Toolkit.Localization;

public class LocalizationService
{
	private static LocalizationService instance;

	private CultureInfo culture;

	private CultureInfo fallbackCulture;

	private EventHandler cultureChanged;

	private ILocalizationProvider localizationProvider;

	public IEnumerable<CultureInfo> Cultures
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			// The current and UI cultures are read on each enumeration, not stored, so they follow
			// later thread culture changes.
			yield return CultureInfo.InvariantCulture;
			yield return CultureInfo.CurrentCulture;
			yield return CultureInfo.CurrentUICulture;
		}
	}

	public event EventHandler CultureChanged
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		add
		{
			cultureChanged = (EventHandler)Delegate.Combine(cultureChanged, value);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		remove
		{
			cultureChanged = (EventHandler)Delegate.Remove(cultureChanged, value);
		}
	}

	public CultureInfo CurrentCulture
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			if (culture == null)
			{
				return CultureInfo.CurrentCulture;
			}
			return culture;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			// CultureInfo does not overload ==, so this compares references: setting the same
			// instance raises nothing, while an equal but distinct instance still raises
			// CultureChanged.
			if (!(culture == value))
			{
				culture = value;
				OnCultureChanged();
			}
		}
	}

	public CultureInfo FallbackCulture
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			if (fallbackCulture == null)
			{
				return CultureInfo.CurrentCulture;
			}
			return fallbackCulture;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			if (!(fallbackCulture == value))
			{
				fallbackCulture = value;
				OnCultureChanged();
			}
		}
	}

	public static LocalizationService Instance
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			if (instance == null)
			{
				instance = new LocalizationService();
			}
			return instance;
		}
	}

	public ILocalizationProvider LocalizationProvider
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return localizationProvider;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		set
		{
			if (localizationProvider != value)
			{
				localizationProvider = value;
				OnCultureChanged();
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public object Localize(string resourceKey)
	{
		return Localize(resourceKey, null);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public object Localize(string resourceKey, object defaultValue)
	{
		object o = defaultValue;
		if (LocalizationProvider != null)
		{
			// A null result is replaced by defaultValue, so callers get null only when
			// defaultValue is null; with no provider, defaultValue is returned unchanged.
			o = LocalizationProvider.GetString(resourceKey, CurrentCulture, FallbackCulture, defaultValue);
			if (o == null)
			{
				o = defaultValue;
			}
		}
		return o;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected void OnCultureChanged()
	{
		// Reading the delegate into a local first keeps the null check and the call on the same
		// handler list.
		EventHandler eventHandler = cultureChanged;
		if (eventHandler != null)
		{
			eventHandler(this, EventArgs.Empty);
		}
	}
}
