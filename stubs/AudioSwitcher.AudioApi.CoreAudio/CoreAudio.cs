// Stand-in of AudioSwitcher.AudioApi.CoreAudio: a plain audio device that keeps its volume in
// memory. It does not touch the sound card; it only lets the player's volume calls run.
using System;

namespace AudioSwitcher.AudioApi.CoreAudio
{
    public class CoreAudioController
    {
        private static readonly CoreAudioDevice defaultDevice = new CoreAudioDevice();

        public CoreAudioDevice DefaultPlaybackDevice
        {
            get { return defaultDevice; }
        }
    }

    public class CoreAudioDevice
    {
        private double volume = 100;

        /// <summary>
        /// Volume on a 0-100 scale; values outside it are clamped.
        /// </summary>
        public double Volume
        {
            get { return volume; }
            set { volume = Math.Max(0, Math.Min(100, value)); }
        }
    }
}
