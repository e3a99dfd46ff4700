// Stand-in of Vlc.DotNet.Core, which no registry here serves: the media player that
// Vlc.DotNet.Wpf's stand-in hands a stream to.
using System;

namespace Vlc.DotNet.Core
{
    public class VlcMediaPlayer
    {
        private readonly Action<Uri> play;

        public VlcMediaPlayer(Action<Uri> play)
        {
            this.play = play;
        }

        /// <summary>Plays the media or stream at mrl; the options are not used.</summary>
        public void Play(string mrl, params string[] options)
        {
            play(new Uri(mrl));
        }
    }
}
