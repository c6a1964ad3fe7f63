// Stand-in for the host application's regional settings (meldanix.controllers.tonopah): the
// user's country, first from the setting country (a two-letter region code such as US).
using System;
using System.Collections.Generic;
using System.Globalization;
using meldanix.models.properties;

namespace meldanix.controllers.tonopah
{
	public class TonopahSettings
	{
		static readonly TonopahSettings settings = new TonopahSettings();
		readonly List<Action> observers = new List<Action>();
		string country = AppSetting.GetSetting("country").Trim();

		TonopahSettings()
		{
		}

		public static TonopahSettings Get
		{
			get { return settings; }
		}

		/// <summary>
		/// The country's region code.
		/// </summary>
		public string Country
		{
			get { lock (observers) return country; }
		}

		/// <summary>
		/// The country's name in the user's language, or its code when the code names no region.
		/// </summary>
		public string LocalizedCountryString
		{
			get
			{
				var code = Country;
				try
				{
					return new RegionInfo(code).DisplayName;
				}
				catch (ArgumentException)
				{
					return code;
				}
			}
		}

		public void RegisterCountryChangedObserver(Action observer)
		{
			if (observer != null)
			{
				lock (observers) observers.Add(observer);
			}
		}

		/// <summary>
		/// Host side: the user chose another country. The observers are told when it changes.
		/// </summary>
		public void SetCountry(string code)
		{
			Action[] toTell;
			lock (observers)
			{
				if (string.Equals(country, code, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				country = code;
				toTell = observers.ToArray();
			}
			Array.ForEach(toTell, observer => observer());
		}
	}
}
