using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace CommonControl
{
    /// <summary>
    /// An image that plays an animated GIF (the loading indicators of the report grids). Setting
    /// GifSource to the file's URI loads its frames and loops them with the delays the file gives.
    /// </summary>
    public class GifImage : Image
    {
        public static readonly DependencyProperty GifSourceProperty =
            DependencyProperty.Register("GifSource", typeof(string), typeof(GifImage), new PropertyMetadata(null, OnGifSourceChanged));

        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        private static void OnGifSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GifImage image = (GifImage)d;
            image.BeginAnimation(SourceProperty, null);
            image.Source = null;
            string source = e.NewValue as string;
            if (string.IsNullOrEmpty(source))
            {
                return;
            }
            GifBitmapDecoder decoder = new GifBitmapDecoder(new Uri(source, UriKind.RelativeOrAbsolute), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            image.Source = decoder.Frames[0];
            if (decoder.Frames.Count < 2)
            {
                return;
            }
            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            TimeSpan time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                time += FrameDelay(frame);
            }
            animation.Duration = time;
            image.BeginAnimation(SourceProperty, animation);
        }

        /// <summary>
        /// The frame's delay from its graphic control extension, in hundredths of a second;
        /// 0.1 s when the file gives none.
        /// </summary>
        private static TimeSpan FrameDelay(BitmapFrame frame)
        {
            BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
            object delay = metadata != null && metadata.ContainsQuery("/grctlext/Delay") ? metadata.GetQuery("/grctlext/Delay") : null;
            int hundredths = delay is ushort ? (ushort)delay : 0;
            return TimeSpan.FromMilliseconds((hundredths > 0 ? hundredths : 10) * 10);
        }
    }
}
