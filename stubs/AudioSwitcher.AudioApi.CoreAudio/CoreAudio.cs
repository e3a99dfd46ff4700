// Stand-in of AudioSwitcher.AudioApi.CoreAudio: the default playback device of the sound card,
// reached through NAudio's Core Audio API (the render endpoint's master volume). Where no audio
// device can be reached (no sound card, or off Windows), DefaultPlaybackDevice is null.
using System;
using NAudio.CoreAudioApi;

namespace AudioSwitcher.AudioApi.CoreAudio
{
    public class CoreAudioController
    {
        public CoreAudioDevice DefaultPlaybackDevice
        {
            get
            {
                try
                {
                    var enumerator = new MMDeviceEnumerator();
                    return new CoreAudioDevice(enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia));
                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message.ToString());
                    return null;
                }
            }
        }
    }

    public class CoreAudioDevice
    {
        private readonly MMDevice device;

        public CoreAudioDevice(MMDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Master volume on a 0-100 scale; values outside it are clamped.
        /// </summary>
        public double Volume
        {
            get { return Math.Round(device.AudioEndpointVolume.MasterVolumeLevelScalar * 100); }
            set { device.AudioEndpointVolume.MasterVolumeLevelScalar = (float)(Math.Max(0, Math.Min(100, value)) / 100); }
        }
    }
}
