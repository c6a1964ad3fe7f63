// Stand-in for the host application's settings and image models (meldanix.models.properties):
// application settings and their alternate (override) sections from the program's App.config,
// the user's internet access choice, and the base of the image managers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using meldanix.helpers.utilityclasses;
using PelviMex;
using PelviMex.Internet;

namespace meldanix.models.properties
{
	public static class AppSetting
	{
		/// <summary>
		/// The appSettings value of settingKey, or "" when there is no such setting.
		/// </summary>
		public static string GetSetting(string settingKey)
		{
			return ConfigurationManager.AppSettings[settingKey] ?? "";
		}
	}

	public static class MeldanixLocalization
	{
		/// <summary>
		/// The value of key in the App.config section named resourceName (a name/value section,
		/// such as pcdroverrides), or "" when there is no such section or key.
		/// </summary>
		public static string GetAlternateSetting(string resourceName, string key)
		{
			var section = ConfigurationManager.GetSection(resourceName) as NameValueCollection;
			return (section == null ? null : section[key]) ?? "";
		}
	}

	/// <summary>
	/// Whether the user lets the program use the internet, and what it may upload: read from the
	/// settings internet.access.allowed (true/false) and internet.upload.level (an UploadLevel
	/// name, None when absent or unknown). The host changes the first with SetAllowed.
	/// </summary>
	public static class InternetAccess
	{
		public enum UploadLevel { None, Safe, SearchData, Unlimited }

		static readonly List<InternetAccessChangedDelegate> observers = new List<InternetAccessChangedDelegate>();
		static volatile bool allowed = AppSetting.GetSetting("internet.access.allowed").Trim().Equals("true", StringComparison.OrdinalIgnoreCase);

		public static bool IsAllowed
		{
			get { return allowed; }
		}

		static UploadLevel uploadLevel = Enum.TryParse(AppSetting.GetSetting("internet.upload.level").Trim(), true, out uploadLevel) ? uploadLevel : UploadLevel.None;

		/// <summary>
		/// What the user allows to be uploaded: first the setting internet.upload.level, then the
		/// user's choice (SetUploadLevel).
		/// </summary>
		public static UploadLevel UploadLevelAllowed
		{
			get { return uploadLevel; }
		}

		/// <summary>
		/// Host side: the user chose what may be uploaded.
		/// </summary>
		public static void SetUploadLevel(UploadLevel level)
		{
			uploadLevel = level;
		}

		public static void RegisterIsAllowedObserver(InternetAccessChangedDelegate observer)
		{
			if (observer != null)
			{
				lock (observers) observers.Add(observer);
			}
		}

		/// <summary>
		/// Host side: the user allowed or forbade internet access. The observers are told when it
		/// changes.
		/// </summary>
		public static void SetAllowed(bool isAllowed)
		{
			InternetAccessChangedDelegate[] toTell;
			lock (observers)
			{
				if (allowed == isAllowed)
				{
					return;
				}
				allowed = isAllowed;
				toTell = observers.ToArray();
			}
			Array.ForEach(toTell, observer => observer());
		}
	}

	/// <summary>
	/// The host's image managers: one per image file, created by TFactory, each keeping its image
	/// once the derived class has decoded it (the host does no decoding itself). Images are files
	/// of the folder Images beside the program; a name without extension means a .png file, and
	/// the standard sizes of an image "name" are the files name_16.png, name_24.png, ...
	/// </summary>
	public abstract class ImageManagerBase<TImage, TFactory> : IImageManager<TImage>
		where TFactory : IImageManagerFactory<TImage>, new()
	{
		static readonly Dictionary<string, ImageManagerBase<TImage, TFactory>> managers =
			new Dictionary<string, ImageManagerBase<TImage, TFactory>>(StringComparer.OrdinalIgnoreCase);
		static readonly TFactory factory = new TFactory();

		protected TImage image;
		protected string filePath;

		protected ImageManagerBase(string path)
		{
			filePath = path;
		}

		public abstract TImage GetImage();

		public static string ImagesFolder
		{
			get { return HostFiles.BesideProgram("Images"); }
		}

		public static TImage GetImage(string imageName)
		{
			var path = Path.Combine(ImagesFolder, Path.HasExtension(imageName) ? imageName : imageName + ".png");
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("There is no image " + imageName + " in " + ImagesFolder, path);
			}
			ImageManagerBase<TImage, TFactory> manager;
			lock (managers)
			{
				if (!managers.TryGetValue(path, out manager))
				{
					// The factory's managers derive from this class (ImageManagerPresentationFactory's do).
					managers.Add(path, manager = (ImageManagerBase<TImage, TFactory>)factory.CreateInstance(path));
				}
			}
			return manager.GetImage();
		}

		public static TImage GetImage16(string imageName) { return GetImage(OfSize(imageName, 16)); }
		public static TImage GetImage24(string imageName) { return GetImage(OfSize(imageName, 24)); }
		public static TImage GetImage32(string imageName) { return GetImage(OfSize(imageName, 32)); }
		public static TImage GetImage48(string imageName) { return GetImage(OfSize(imageName, 48)); }
		public static TImage GetImage64(string imageName) { return GetImage(OfSize(imageName, 64)); }

		static string OfSize(string imageName, int pixels)
		{
			var extension = Path.GetExtension(imageName);
			return imageName.Substring(0, imageName.Length - extension.Length) + "_" + pixels + (extension.Length > 0 ? extension : ".png");
		}

		protected void LogDebug(string message)
		{
			PelviMex.Core.Instance.GetLogger(GetType()).Debug(message);
		}
	}
}
