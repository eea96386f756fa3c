/*
 * Chooses and sizes the image shown for one import item in the browser. CreateImageSource picks
 * the image by asset type: folder resources for folders and project packages, the locked-media
 * images for locked audio and video, the delay-load default for unlocked audio, and otherwise the
 * import object's own image through the base loader. When the element's width changes, the
 * requested thumbnail resolution can be raised to the next power of two and the image reloaded.
 * Measure and arrange share one helper that scales the source size within the given size according
 * to the Stretch mode.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    /// <summary>
    /// Specialized version of a thumbnail for the need of import
    /// </summary>
    internal class BrowserThumbnail : ImportDelayLoadedThumbnail
    {
        #region Dependency Properties

        /// <summary>
        /// Locked Video Image Source
        /// </summary>
        public static readonly DependencyProperty LockedVideoImageSourceProperty =
            DependencyProperty.Register("LockedVideoImageSource", typeof(ImageSource), typeof(BrowserThumbnail),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the Locked Video Source
        /// </summary>
        public ImageSource LockedVideoImageSource
        {
            get { return (ImageSource)GetValue(LockedVideoImageSourceProperty); }
            set { SetValue(LockedVideoImageSourceProperty, value); }
        }

        /// <summary>
        /// Locked Audio Image Source
        /// </summary>
        public static readonly DependencyProperty LockedAudioImageSourceProperty =
            DependencyProperty.Register("LockedAudioImageSource", typeof(ImageSource), typeof(BrowserThumbnail),
                                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the Locked Audio Source
        /// </summary>
        public ImageSource LockedAudioImageSource
        {
            get { return (ImageSource)GetValue(LockedAudioImageSourceProperty); }
            set { SetValue(LockedAudioImageSourceProperty, value); }
        }
        #endregion Dependency Properties
        protected override ImageSource CreateImageSource(object importObject, DelayImageLoadOptions loadOptions, ImageSource delayLoadDefault)
        {
            IImportObject iObject = importObject as IImportObject;

            // note: timing is important here --
            // if it gets the default, it will be overwritten just async image load start, which would end in us never seeing a new
            // image, as the import object image changes multiple times during interactions
            if (iObject == null)
            {
                // Input that is not an IImportObject gets the default image unchanged.
                return delayLoadDefault;
            }
            // Folders never load a file image: a file record whose path is a project package shows
            // the bundle resource, and any other folder shows the projects resource.
            if (iObject.Record.AssetType == ImportItemAssetType.Folder)
            {
                if ((iObject.Record is ImportFileRecord) && FileExtHelper.Instance.FileIsProjectPackage((iObject.Record as ImportFileRecord).FullPath))
                {
                    return (ImageSource)FindResource("Skin02_LibThumbProjectBundles_Image");
                }
                else
                {
                    return (ImageSource)FindResource("Skin02_LibThumbProjects_Image");
                }
            }
            else if (iObject.Record.AssetType == ImportItemAssetType.Audio)
            {
                // Unlocked audio keeps the default image and never reaches the base loader.
                if (!iObject.IsMediaLocked)
                {
                    return delayLoadDefault;
                }

                return LockedAudioImageSource;
            }
            else if (iObject.Record.AssetType == ImportItemAssetType.Video)
            {
                // Unlocked video falls through to the base loader like other asset types.
                if (iObject.IsMediaLocked)
                {
                    return LockedVideoImageSource;
                }
            }

            // The base loader receives the import object's own ImageSource, not the import object
            // itself.
            return base.CreateImageSource(iObject.ImageSource, loadOptions, delayLoadDefault);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Only width changes trigger a resolution check; a change in height alone keeps the
            // current thumbnail size.
            if (sizeInfo.WidthChanged)
            {
                double idealResolution = Math.Max(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
                // Rounds the larger side up to a power of two: for 150 x 100, log2 150 is about
                // 7.23, the ceiling is 8, so the result is 256.
                int supportedResolution = (int)Math.Pow(2, Math.Ceiling(Math.Log(idealResolution, 2)));
                // Reloads only when the resolution grows, so shrinking the element neither lowers
                // the thumbnail resolution nor reloads.
                if (supportedResolution > Math.Max(ThumbnailWidth, ThumbnailHeight))
                {
                    ThumbnailWidth = supportedResolution;
                    ThumbnailHeight = supportedResolution;
                    Reload();
                }
            }
        }

        /// <summary>
        /// Measure and arrange share the same sizing, so both passes report the scaled image size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureArrangeHelper(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return MeasureArrangeHelper(finalSize);
        }

        private Size MeasureArrangeHelper(Size inputSize)
        {
            ImageSource imageSource = Source;

            // An unbounded size on either axis returns SourceSize as it is.
            if (double.IsInfinity(inputSize.Width) || double.IsInfinity(inputSize.Height))
            {
                return SourceSize;
            }
            else if (imageSource == null)
            {
                return inputSize;
            }

            // An empty SourceSize falls back to the image's own Width and Height.
            Size sourceSize = SourceSize.IsEmpty ? new Size(Source.Width, Source.Height) : SourceSize;

            // Compute scaling factors for both axes
            Size scale = ComputeScaleFactor(inputSize, sourceSize, Stretch);

            sourceSize.Width *= scale.Width;
            sourceSize.Height *= scale.Height;

            return sourceSize;
        }
        /// <summary>
        /// Computes the per-axis scale for the Stretch mode. Example: available 200 x 100 with
        /// content 400 x 400 gives 0.5 and 0.25; Uniform uses 0.25 (100 x 100), UniformToFill uses
        /// 0.5 (200 x 200), and Fill keeps both (200 x 100). Stretch.None, or both axes unbounded,
        /// leaves 1.0.
        /// </summary>
        private static Size ComputeScaleFactor(Size availableSize,
                                         Size contentSize,
                                         Stretch stretch)
        {
            // Compute scaling factors for both axes
            double scaleX = 1.0;
            double scaleY = 1.0;

            bool isConstrainedWidth = !double.IsPositiveInfinity(availableSize.Width);
            bool isConstrainedHeight = !double.IsPositiveInfinity(availableSize.Height);

            if ((stretch == Stretch.Uniform) ||
                (stretch == Stretch.UniformToFill) ||
                (stretch == Stretch.Fill))
            {
                // We only need to compute the ratio if at least one dimension is constrained
                if (isConstrainedWidth || isConstrainedHeight)
                {
                    // A zero content dimension yields a scale of 0 instead of dividing by zero.
                    scaleX = IsZero(contentSize.Width) ?
                        0.0 : availableSize.Width / contentSize.Width;

                    scaleY = IsZero(contentSize.Height) ?
                        0.0 : availableSize.Height / contentSize.Height;


                    // With one axis unbounded, the bounded axis's scale is copied so the aspect
                    // ratio is kept.
                    if (!isConstrainedWidth)
                    {
                        scaleX = scaleY;
                    }
                    else if (!isConstrainedHeight)
                    {
                        scaleY = scaleX;
                    }
                    else
                    {
                        // If not preserving aspect ratio, then just apply transform to fit
                        switch (stretch)
                        {
                            case Stretch.Uniform:
                                double minscale = (scaleX < scaleY ? scaleX : scaleY);
                                scaleY = scaleX = minscale;
                                break;
                            
                            case Stretch.UniformToFill:
                                double maxscale = scaleX > scaleY ? scaleX : scaleY;
                                scaleY = scaleX = maxscale;
                                break;

                            case Stretch.Fill:
                            default:
                                break;
                        }
                    }
                }
            }

            return new Size(scaleX, scaleY);
        }
        private static bool IsZero(double value)
        {
            // Double.Epsilon is the smallest positive double, so this is true only for zero or
            // negative zero.
            return Math.Abs(value) < Double.Epsilon;
        }
    }
}
