/*
 * Loads images as WPF ImageSource objects, either synchronously or on the thread pool.
 * ImageManagerPresentation decodes one file per instance and keeps it for later calls. The sync
 * and async presenters map a requested standard size to one of five static loaders through a table
 * that both share. The async presenter loads under a per-instance lock, freezes the result so it
 * can cross threads, and hands it to the UI synchronization queue for the callback.
 */
using meldanix.models.properties;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using PelviMex.View;
using System.Threading;
using PelviMex;

namespace PelviMex
{
	class ImageManagerPresentationFactory : IImageManagerFactory<ImageSource>
	{
		public IImageManager<ImageSource> CreateInstance (string imagePath)
		{
			return new ImageManagerPresentation (imagePath);
		}
	}
	
	
	class ImageManagerPresentation : ImageManagerBase<ImageSource, ImageManagerPresentationFactory>
	{
		internal ImageManagerPresentation (string path) : base (path) {}
		
		public override ImageSource GetImage ()
		{
            // The decoded bitmap is kept in the inherited image field, so the file is decoded on
            // the first call for this instance and reused after that.
            if (image == null)
            {
            	LogDebug("Requested uncached image from path " + filePath);
                BitmapImage newBitmapImage = new BitmapImage ();
                newBitmapImage.BeginInit ();
                // IgnoreColorProfile skips applying any embedded color profile while the bitmap is
                // decoded.
                newBitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                newBitmapImage.UriSource = new Uri (filePath);
                newBitmapImage.EndInit ();
                image = newBitmapImage;
                // reading the width forces the image to load
                double width = image.Width;
            }
            else 
            {
            	LogDebug("Requested cached image from path " + filePath);
            }
            return image;
		}
	}
	
	
	class ImageManagerPresentationBase
	{
		static readonly object methodSync = new Object ();
		protected delegate ImageSource LoadImageDelegate (string imageName);
		static LoadImageDelegate[] _methodForEnum = null;
		
		protected static LoadImageDelegate[] MethodForEnum 
		{
			get 
			{
				lock (methodSync)
				{
					// The table is built once on first use. It is indexed by the numeric value of
					// ImageManagerStandardSizes, so entries 0 to 4 must keep the order of that
					// enum's values, and a size outside 0 to 4 throws IndexOutOfRangeException.
					return _methodForEnum = _methodForEnum ?? new LoadImageDelegate[5] {
					   ImageManagerPresentation.GetImage16,
					   ImageManagerPresentation.GetImage24,
					   ImageManagerPresentation.GetImage32,
					   ImageManagerPresentation.GetImage48,
					   ImageManagerPresentation.GetImage64};
				}
			}
		}
	}
	
	
	class SyncImageManagerPresentation : ImageManagerPresentationBase, IImageManagerPresentation
	{
		public void GetImage(string imageName,ImageLoadedPresentationDelegate onLoaded)
		{
			OnImageLoaded(ImageManagerPresentation.GetImage(imageName), onLoaded);
		}

		public void ImageManagerStandardSizes(ImageManagerStandardSizes imageSize,string imageName,ImageLoadedPresentationDelegate onLoaded)
		{
			OnImageLoaded(MethodForEnum[(int)imageSize](imageName), onLoaded);
		}

		public string ImagesFolder 
		{
			get
			{
				return ImageManagerPresentation.ImagesFolder;
			}
		}
		
		void OnImageLoaded(ImageSource imageSource, ImageLoadedPresentationDelegate onLoaded)
		{
			// A null callback discards the loaded image instead of throwing; the image is still
			// loaded.
			if (null != onLoaded) onLoaded(imageSource);
		}
	}
	
	
	class ASyncImageManagerPresentation : ImageManagerPresentationBase, IImageManagerPresentation
	{
		readonly object sync = new Object ();

		public void GetImage(string imageName,ImageLoadedPresentationDelegate onLoaded)
		{
			QueueLoadImage(imageName, ImageManagerPresentation.GetImage, onLoaded);
		}
		
		public void ImageManagerStandardSizes(ImageManagerStandardSizes imageSize,string imageName,ImageLoadedPresentationDelegate onLoaded)
		{
			QueueLoadImage(imageName, MethodForEnum[(int)imageSize], onLoaded);
		}

		public string ImagesFolder 
		{
			get
			{
				return ImageManagerPresentation.ImagesFolder;
			}
		}

		void QueueLoadImage(string imageName, LoadImageDelegate loadFunc, ImageLoadedPresentationDelegate onLoaded)
		{
			// Unless both a loader and a callback are given, nothing is queued and no image is
			// loaded.
			if((null != loadFunc) && (null != onLoaded))
			{
				ThreadPool.QueueUserWorkItem(o => QueueLoadImageImp(imageName, loadFunc, onLoaded));	
			}
		}
		
		void QueueLoadImageImp(string imageName, LoadImageDelegate loadFunc, ImageLoadedPresentationDelegate onLoaded)
		{
			ImageSource image;
			// Only one of this instance's queued loads runs its loader at a time, although several
			// pool threads may wait here.
			lock(sync)
			{
				image = loadFunc(imageName);
			}
			// Freezing makes the image read-only, so the callback on the UI thread can use an
			// object that was created on a pool thread.
			image.Freeze();
			Core.Instance.UISynchronization.QueueTask(()=>onLoaded(image));
		}
	}
}
