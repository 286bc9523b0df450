/*
 * Plays an animated progress indicator by cutting a vertical sprite sheet into 24 frames and
 * stepping through them on WPF's per-frame rendering event while the control is visible. The
 * frames are rebuilt each time the control becomes visible, and the rendering handler is detached
 * when it is hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QUALERIO {
	/// <summary>
	/// Interaction logic for CustomProgress.xaml
	/// </summary>
	public partial class CustomProgress : UserControl {
		/// <summary>
		/// Holds the most recently constructed instance.
		/// </summary>
		public static CustomProgress customProgress;

		public CustomProgress() {
			InitializeComponent();
			customProgress = this;
		}

		private const int NumberOfFrames = 24;
		private int FrameWidth = 144; // Default value
		private int FrameHeight = 16; // Default value

		public static List<Image> Images = [];
		public static List<CroppedBitmap> CroppedBitmaps = [];

		private int currentFrame;
		public static readonly System.TimeSpan TimePerFrame = System.TimeSpan.FromSeconds(0.05);
		private System.TimeSpan timeTillNextFrame;

		private void OnUpdate(object sender, object e) {
			// Each render adds 1/24 s, about 0.042 s, so the 0.05 s threshold is passed on every
			// second call (0.083 > 0.05), after which the counter restarts at zero.
			timeTillNextFrame += System.TimeSpan.FromSeconds(1.0f / 24.0f);

			if (timeTillNextFrame > TimePerFrame) {
				// Wraps from the last frame back to the first: (23 + 1 + 24) % 24 = 0.
				currentFrame = (currentFrame + 1 + NumberOfFrames) % NumberOfFrames;

				main.Source = CroppedBitmaps[currentFrame];

				timeTillNextFrame = System.TimeSpan.Zero;
			}
		}

		private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (FunctionNano.Helper.AmIPE()) {
				return;
			}

			if ((bool)e.NewValue) {
				BitmapImage myBitmap = CustomProgress.LoadBitmap("ProgressSpriteSheet", false);
				// Frames are stacked vertically and each spans the full width, so a sheet 384
				// pixels tall gives frames 16 pixels high.
				FrameHeight = myBitmap.PixelHeight / NumberOfFrames;
				FrameWidth = myBitmap.PixelWidth;

				CroppedBitmaps.Clear();
				for (int i = 0; i < NumberOfFrames; i++) {
					Int32Rect rect = new(0, i * FrameHeight, FrameWidth, FrameHeight);
					CroppedBitmap croppedBitmap = new(LoadBitmap("ProgressSpriteSheet", true), rect);
					CroppedBitmaps.Add(croppedBitmap);
				}

				CompositionTarget.Rendering += OnUpdate;

			} else {
				CompositionTarget.Rendering -= OnUpdate;
			}
		}

		public static BitmapImage LoadBitmap(string ResourceName, bool freeze) {
			string resourceName = ResourceName + ".png";

			string basePath;
			// Picks the 144dpi or 96dpi resource folder to match the display setting that HighDPI
			// reports.
			if (OOSoftware.Shared.Lib.UI.Support.HighDPI.IsHighDPI) {
				basePath = "pack://application:,,,/Resources/144dpi/";
			} else {
				basePath = "pack://application:,,,/Resources/96dpi/";
			}

			var src = new BitmapImage(new Uri(basePath + resourceName, UriKind.Absolute));
			if (freeze) {
				// A frozen bitmap can no longer be modified and may be used from threads other
				// than the one that created it.
				src.Freeze();
			}

			return src;
		}
	}
}
