// Stand-in of Vlc.DotNet.Wpf, which no registry here serves: the control plays what its media
// player is given in WPF's own MediaElement.
using System;
using System.IO;
using System.Windows.Controls;
using Vlc.DotNet.Core;

namespace Vlc.DotNet.Wpf
{
    public class VlcControl : UserControl
    {
        public VlcControl()
        {
            var player = new MediaElement { LoadedBehavior = MediaState.Manual, UnloadedBehavior = MediaState.Manual };
            Content = player;
            SourceProvider = new VlcSourceProvider(player);
        }

        public VlcSourceProvider SourceProvider { get; }
    }

    public class VlcSourceProvider : IDisposable
    {
        private readonly MediaElement player;

        public VlcSourceProvider(MediaElement player)
        {
            this.player = player;
        }

        public VlcMediaPlayer MediaPlayer { get; private set; }

        /// <summary>The native library folder and options are not used: WPF plays the media.</summary>
        public void CreatePlayer(DirectoryInfo libDirectory, params string[] options)
        {
            MediaPlayer = new VlcMediaPlayer(source =>
            {
                player.Source = source;
                player.Play();
            });
        }

        public void Dispose()
        {
            player.Stop();
            player.Close();
            MediaPlayer = null;
        }
    }
}
