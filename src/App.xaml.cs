/*
 * Prepares media playback for the whole process before base startup opens any window. It sets a
 * WebView2 browser argument. Then, only in a 64-bit process on a 64-bit OS, it checks c:\ffmpeg
 * for a fixed set of FFmpeg libraries and tools and records the result in
 * NorvaLixConfig.FFMPEG_SUPPORT, which other code reads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Unosquare.FFME;

namespace NorvaLix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Every WebView2 of the program plays media with sound without a user gesture, so
            // videos and YouTube blocks start by themselves.
            Environment.SetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS", "--autoplay-policy=no-user-gesture-required");
            // In a 32-bit process neither branch runs, so FFMPEG_SUPPORT keeps its default of
            // false.
            if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess)
            {
                // Every listed file must exist; one missing file selects the else branch and
                // disables FFmpeg.
                if (
                    System.IO.Directory.Exists("c:\\ffmpeg")
                    &&
                    File.Exists("c:\\ffmpeg\\avcodec-58.dll")
                    && File.Exists("c:\\ffmpeg\\avdevice-58.dll")
                    && File.Exists("c:\\ffmpeg\\avfilter-7.dll")
                    && File.Exists("c:\\ffmpeg\\avformat-58.dll")
                    && File.Exists("c:\\ffmpeg\\avutil-56.dll")
                    && File.Exists("c:\\ffmpeg\\postproc-55.dll")
                    && File.Exists("c:\\ffmpeg\\swresample-3.dll")
                    && File.Exists("c:\\ffmpeg\\swscale-5.dll")
                    && File.Exists("c:\\ffmpeg\\ffmpeg.exe")
                    && File.Exists("c:\\ffmpeg\\ffplay.exe")
                    && File.Exists("c:\\ffmpeg\\ffprobe.exe"))
                {
                    Console.WriteLine("FFMPEG IS EXISTS");
                    NorvaLixConfig.FFMPEG_SUPPORT = true;
                    Library.FFmpegDirectory = "c:\\ffmpeg";
                    Library.LoadFFmpeg();
                    // Any message FFmpeg logs, not only errors, turns FFMPEG_SUPPORT off again for
                    // the rest of the run.
                    MediaElement.FFmpegMessageLogged += (s, ev) => {
                        NorvaLixConfig.FFMPEG_SUPPORT = false;
                        Debug.WriteLine(ev.Message);
                };
                }else
                {
                    Console.WriteLine("FFMPEG IS NOT EXISTS");
                    NorvaLixConfig.FFMPEG_SUPPORT = false;
                }

            }
            base.OnStartup(e);
        }


    }
}
