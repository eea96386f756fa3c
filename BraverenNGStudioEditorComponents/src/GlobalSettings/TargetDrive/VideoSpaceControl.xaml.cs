/*
 * A user control that exposes disk space, data-rate emptiness, hours and minutes as dependency
 * properties so that its XAML can bind to them. DiskSpace, Hour and Minute have the double, int
 * and int types that VideoSpaceMultiValueConvertor casts its inputs to.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
	/// <summary>
	/// Interaction logic for VideoSpaceControl.xaml
	/// </summary>
	public partial class VideoSpaceControl : UserControl
	{
		/// <summary>
		/// The default is written as 0.0 because a dependency property's default value must match
		/// its registered type exactly; a plain 0 (an int) would make registration throw.
		/// </summary>
		public static DependencyProperty DiskSpaceProperty =
			DependencyProperty.Register(
			"DiskSpace",
			typeof(double),
			typeof(VideoSpaceControl),
				new FrameworkPropertyMetadata(0.0));

		public double DiskSpace
		{
			get { return (double)GetValue(DiskSpaceProperty); }
			set { SetValue(DiskSpaceProperty, value); }
		}

		/// <summary>
		/// Defaults to true, so a control whose EmptyDataRate is never set reports the data rate as
		/// empty.
		/// </summary>
		public static DependencyProperty EmptyDataRateProperty =
			DependencyProperty.Register(
			"EmptyDataRate",
			typeof(bool),
			typeof(VideoSpaceControl),
				new FrameworkPropertyMetadata(true));

		public bool EmptyDataRate
		{
			get { return (bool)GetValue(EmptyDataRateProperty); }
			set { SetValue(EmptyDataRateProperty, value); }
		}

		/// <summary>
		/// The int defaults of Hour and Minute must also match their registered type exactly.
		/// </summary>
		public static DependencyProperty HourProperty =
			DependencyProperty.Register(
			"Hour",
			typeof(int),
			typeof(VideoSpaceControl),
				new FrameworkPropertyMetadata(0));

		public int Hour
		{
			get { return (int)GetValue(HourProperty); }
			set { SetValue(HourProperty, value); }
		}

		public static DependencyProperty MinuteProperty =
			DependencyProperty.Register(
			"Minute",
			typeof(int),
			typeof(VideoSpaceControl),
				new FrameworkPropertyMetadata(0));

		public int Minute
		{
			get { return (int)GetValue(MinuteProperty); }
			set { SetValue(MinuteProperty, value); }
		}

		public VideoSpaceControl()
		{
			this.InitializeComponent();
		}
	}
}
