// Stand-in for the host toolkit's delay-loaded image (Braveren.AppFramework.WPF, assembly AfWPFTools): an Image that
// makes its picture from SourceObject through CreateImageSource, shows the progress image meanwhile, and takes the final
// picture (from any thread) through SetFinalImageSourceAndAspect.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
	public class DelayLoadedImage : Image
	{
		public static readonly DependencyProperty SourceObjectProperty =
			DependencyProperty.Register("SourceObject", typeof(object), typeof(DelayLoadedImage),
				new PropertyMetadata(null, (d, e) => ((DelayLoadedImage)d).Reload()));

		public static readonly DependencyProperty LoadProgressImageSourceProperty =
			DependencyProperty.Register("LoadProgressImageSource", typeof(ImageSource), typeof(DelayLoadedImage));

		public static readonly DependencyProperty LoadFailedImageSourceProperty =
			DependencyProperty.Register("LoadFailedImageSource", typeof(ImageSource), typeof(DelayLoadedImage));

		public DelayLoadedImage()
		{
			SourceSize = Size.Empty;
		}

		public object SourceObject
		{
			get { return GetValue(SourceObjectProperty); }
			set { SetValue(SourceObjectProperty, value); }
		}

		public ImageSource LoadProgressImageSource
		{
			get { return (ImageSource)GetValue(LoadProgressImageSourceProperty); }
			set { SetValue(LoadProgressImageSourceProperty, value); }
		}

		public ImageSource LoadFailedImageSource
		{
			get { return (ImageSource)GetValue(LoadFailedImageSourceProperty); }
			set { SetValue(LoadFailedImageSourceProperty, value); }
		}

		/// <summary>The pixel size of the final picture; Size.Empty until one is set.</summary>
		public Size SourceSize { get; private set; }

		/// <summary>Makes the picture from SourceObject again.</summary>
		public void Reload()
		{
			Source = SourceObject == null ? null : CreateImageSource(SourceObject, DelayImageLoadOptions.SyncAndAsync, LoadProgressImageSource);
		}

		/// <summary>The picture for a source object: the object itself when it is an image, else the default.</summary>
		protected virtual ImageSource CreateImageSource(object imgSrc, DelayImageLoadOptions loadOptions, ImageSource delayLoadDefault)
		{
			return imgSrc as ImageSource ?? delayLoadDefault;
		}

		protected void SetFinalImageSourceAndAspect(ImageSource imageSource, double aspect)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() => SetFinalImageSourceAndAspect(imageSource, aspect)));
				return;
			}
			SourceSize = imageSource == null ? Size.Empty : new Size(imageSource.Width, imageSource.Height);
			Source = imageSource;
			InvalidateMeasure();
		}
	}
}
