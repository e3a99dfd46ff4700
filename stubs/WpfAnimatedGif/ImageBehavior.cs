// Stand-in of WpfAnimatedGif, which no registry here serves: shows the frames of a GIF in turn on
// an Image.
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static void SetAnimatedSource(Image image, ImageSource source)
        {
            image.BeginAnimation(Image.SourceProperty, null);
            image.Source = source;

            var bitmap = source as BitmapImage;
            if (bitmap?.UriSource == null)
            {
                return;
            }

            var decoder = BitmapDecoder.Create(bitmap.UriSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            if (decoder.Frames.Count < 2)
            {
                return;
            }

            // This stub loops forever and shows each decoded frame as it is. WpfAnimatedGif by
            // default follows the GIF's own repeat count and composes each frame with its offset
            // and disposal.
            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            var time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                time += FrameDelay(frame);
            }
            animation.Duration = time;
            image.BeginAnimation(Image.SourceProperty, animation);
        }

        /// <summary>The frame's own delay (in hundredths of a second), 100 ms when it has none.</summary>
        private static TimeSpan FrameDelay(BitmapFrame frame)
        {
            try
            {
                if ((frame.Metadata as BitmapMetadata)?.GetQuery("/grctlext/Delay") is ushort delay && delay > 0)
                {
                    return TimeSpan.FromMilliseconds(delay * 10);
                }
            }
            catch (NotSupportedException)
            {
            }
            return TimeSpan.FromMilliseconds(100);
        }
    }
}
