// Stand-in of ffme.win (the FFmpeg media element), which no registry here serves: the members the
// player calls, handing the playing on to WPF's own MediaElement.
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Unosquare.FFME.Common;

namespace Unosquare.FFME
{
    public class MediaElement : UserControl
    {
        private readonly System.Windows.Controls.MediaElement player = new System.Windows.Controls.MediaElement
        {
            LoadedBehavior = MediaState.Manual,
            UnloadedBehavior = MediaState.Manual
        };
        private volatile bool isPlaying;
        private volatile bool isOpen;

        /// <summary>
        /// Raised for the messages of the FFmpeg library; the stand-in plays without it, so it
        /// has none.
        /// </summary>
#pragma warning disable CS0067
        public static event EventHandler<MediaLogMessageEventArgs> FFmpegMessageLogged;
#pragma warning restore CS0067

        /// <summary>Raised once opened media is ready to play.</summary>
        public event EventHandler MediaReady;
        public event EventHandler MediaEnded;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public MediaElement()
        {
            Content = player;
            player.MediaOpened += (s, e) =>
            {
                isOpen = true;
                MediaReady?.Invoke(this, EventArgs.Empty);
            };
            player.MediaEnded += (s, e) =>
            {
                isPlaying = false;
                MediaEnded?.Invoke(this, EventArgs.Empty);
            };
            player.MediaFailed += (s, e) =>
            {
                isOpen = false;
                isPlaying = false;
                MediaFailed?.Invoke(this, new MediaFailedEventArgs(e.ErrorException));
            };
        }

        public Stretch Stretch
        {
            get { return player.Stretch; }
            set { player.Stretch = value; }
        }

        /// <summary>Readable from any thread.</summary>
        public bool IsPlaying
        {
            get { return isPlaying; }
        }

        /// <summary>Readable from any thread.</summary>
        public bool IsOpen
        {
            get { return isOpen; }
        }

        public bool IsMuted
        {
            get { return player.IsMuted; }
            set { run(() => player.IsMuted = value); }
        }

        public TimeSpan Position
        {
            get { return player.Position; }
            set { run(() => player.Position = value); }
        }

        /// <summary>
        /// Opens the media without playing it; MediaReady follows once it has opened.
        /// </summary>
        public void Open(Uri source)
        {
            isOpen = false;
            isPlaying = false;
            run(() =>
            {
                player.Source = source;
                player.Pause();
            });
        }

        public void Play()
        {
            isPlaying = true;
            run(() => player.Play());
        }

        public void Stop()
        {
            isPlaying = false;
            run(() => player.Stop());
        }

        public void Close()
        {
            isOpen = false;
            isPlaying = false;
            run(() =>
            {
                player.Close();
                player.Source = null;
            });
        }

        /// <summary>
        /// The commands may come from any thread, as the player's timers send them; WPF's
        /// MediaElement takes them on its own.
        /// </summary>
        private void run(Action command)
        {
            if (Dispatcher.CheckAccess())
            {
                command();
            }
            else
            {
                Dispatcher.BeginInvoke(command);
            }
        }
    }

    public static class Library
    {
        public static string FFmpegDirectory { get; set; }

        /// <summary>
        /// The stand-in plays through WPF and loads nothing.
        /// </summary>
        public static bool LoadFFmpeg()
        {
            return true;
        }
    }
}

namespace Unosquare.FFME.Common
{
    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }

    public class MediaLogMessageEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
