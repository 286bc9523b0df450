/*
 * A splash window that opens at the last saved screen position, shows a PNG chosen by display
 * scaling, and closes when clicked. The constructor stores the new instance in a static field, and
 * the click handler closes the window through that field rather than through `this`.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Reflection;
using FunctionNano;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        /// <summary>
        /// Holds the most recently constructed splash, so clicking any splash closes the newest
        /// one.
        /// </summary>
        public static Splash? splash;
        public Splash()
        {
            InitializeComponent();
            try
            {
                // If reading the saved position throws, the window keeps the position set in XAML.
                Top = SettingClass.LastPostitionY;
                Left = SettingClass.LastPostitionX;
            }
            catch
            {
                // ignore this exception
            }
            splash = this;
        }

        private void Splash_Loaded(object sender, RoutedEventArgs e)
        {
            setImage(splashImg, "Splash");
        }

        /// <summary>
        /// Any failure while building the image source, such as a missing file, is logged and not
        /// rethrown, and the image keeps its previous source.
        /// </summary>
        public static void setImage(Image image, string ResourceName)
        {
            try
            {
                SetImageSource(image, ResourceName);
            }
            catch (Exception ex)
            {
                FunctionNano.Helper.LogException(ex);
            }
        }
        public static void SetImageSource(Image image, string ResourceName)
        {
            // The 144dpi folder is used only when the converted width exceeds 96; for example,
            // ResourceName "Splash" otherwise loads <exe folder>\Resources\96dpi\Splash.png.
            Helper.TransformToPixels(96, 96, out int inWidthPixel, out _);
            //laden auf 96 dpi Vorbereitung
            if (inWidthPixel > 96)
            {
                image.Source = new BitmapImage(new Uri($"{System.IO.Directory.GetParent(Assembly.GetExecutingAssembly().Location)}\\Resources\\144dpi\\{ResourceName}.png", UriKind.Absolute));
            }
            else
            {
                image.Source = new BitmapImage(new Uri($"{System.IO.Directory.GetParent(Assembly.GetExecutingAssembly().Location)}\\Resources\\96dpi\\{ResourceName}.png", UriKind.Absolute));
            }
        }

        private void Splash_Click(object sender, RoutedEventArgs e)
        {
            splash?.Close();
        }
    }
}
