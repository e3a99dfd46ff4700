/*
 * Gathers hardware, OS, network, display and audio facts about the host from WMI queries,
 * network-interface and DNS lookups, WPF system parameters and the Core Audio default device.
 * GetDeviceInfo calls most of these getters in turn and packs the results into one nested JSON
 * document. The default playback device is looked up once and kept in a static field that the
 * volume getter and setter share. Each WMI getter starts from an empty string or zero and catches
 * ManagementException, so a failed query returns that starting value. CaptureCurrentScreen works
 * on its own: it copies the screen into a JPEG file and returns the file's path.
 */
using System;
using System.Management;
using System.Net;
using System.Net.Sockets;
using AudioSwitcher.AudioApi.CoreAudio;
using Newtonsoft.Json;
using System.Windows;
using System.Collections.Generic;
using System.Deployment.Application;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace NorvaLix.Helpers
{
    class DeviceInfoHelper
    {
        /// <summary>
        /// The code here assigns this only while it is null, so the device found on first use keeps
        /// serving both volume methods.
        /// </summary>
        public static CoreAudioDevice defaultPlaybackDevice;

        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap creates in CaptureCurrentScreen; the handle
        /// is not released by disposing the System.Drawing.Bitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        public static string GetCPUSerialNo()
        {
            string serial = string.Empty;
            try
            {
                // Win32_SystemEnclosure describes the chassis, so this is the enclosure's
                // SerialNumber rather than a processor value; if several instances come back, the
                // last one's value is kept.
                ManagementObjectSearcher mosSerial = new ManagementObjectSearcher("SELECT * FROM Win32_SystemEnclosure");
                foreach (ManagementObject mo in mosSerial.Get())
                {
                    serial = mo.Properties["SerialNumber"].Value.ToString();
                }
            }
            catch (ManagementException)
            {
            }

            return serial;
        }

        public static string GetCPUManufacturer()
        {
            string manufacturer = string.Empty;
            try
            {
                // Reads Manufacturer from the same chassis class as GetCPUSerialNo, not from
                // Win32_Processor.
                ManagementObjectSearcher mosSerial = new ManagementObjectSearcher("SELECT * FROM Win32_SystemEnclosure");
                foreach (ManagementObject mo in mosSerial.Get())
                {
                    manufacturer = mo.Properties["Manufacturer"].Value.ToString();
                }
            }
            catch (ManagementException)
            {
            }

            return manufacturer;
        }

        public static string GetCPUName()
        {
            string cpuName = string.Empty;
            try
            {
                // On a machine with several processors, each instance overwrites cpuName, so the
                // last processor's Name is returned.
                ManagementObjectSearcher mosCPUName = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                foreach (ManagementObject mo in mosCPUName.Get())
                {
                    cpuName = mo.Properties["Name"].Value.ToString();
                }
            }
            catch (ManagementException)
            {
            }

            return cpuName;
        }

        public static string GetComputerModel()
        {
            string model = string.Empty;
            try
            {
                // Model comes from the single computer-system instance, so this is the machine
                // model rather than a component.
                ManagementObjectSearcher mosCPUName = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
                foreach (ManagementObject mo in mosCPUName.Get())
                {
                    model = mo.Properties["Model"].Value.ToString();
                }
            }
            catch (ManagementException)
            {
            }

            return model;
        }

        public static string GetOSName()
        {
            string osName = string.Empty;
            try
            {
                // Caption is the OS display name; only one Win32_OperatingSystem instance is
                // expected, but the last would win.
                ManagementObjectSearcher mosCPUName = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject mo in mosCPUName.Get())
                {
                    osName = mo.Properties["Caption"].Value.ToString();
                }
            }
            catch (ManagementException)
            {
            }

            return osName;
        }

        public static string GetOSArchitecture()
        {
            string osArch = string.Empty;
            try
            {
                // OSArchitecture is a text value such as "64-bit", returned unchanged.
                ManagementObjectSearcher mosCPUName = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject mo in mosCPUName.Get())
                {
                    osArch = mo.Properties["OSArchitecture"].Value.ToString();
                }
            }
            catch (ManagementException)
            {
            }

            return osArch;
        }

        public static string GetGraphicCardName()
        {
            string gcName = string.Empty;
            try
            {
                // With more than one video controller, only the last adapter's Name is returned.
                ManagementObjectSearcher mosCPUName = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
                foreach (ManagementObject mo in mosCPUName.Get())
                {
                    gcName = mo.Properties["Name"].Value.ToString();
                }
            }
            catch (ManagementException)
            {
            }

            return gcName;
        }

        public static string GetLocalStorage()
        {
            string listDrive = string.Empty;
            try
            {
                ManagementObjectSearcher mosCPUName = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk");
                foreach (ManagementObject mo in mosCPUName.Get())
                {
                    // Logical disks that report no Size are skipped, so they appear neither in
                    // this list nor in the storage totals.
                    if (mo.Properties["Size"].Value != null)
                    {
                        String dName = mo.Properties["DeviceID"].Value.ToString();
                        String dSpace = mo.Properties["FreeSpace"].Value.ToString();
                        String dTotal = mo.Properties["Size"].Value.ToString();
                        // Each kept disk adds a bracketed segment with a trailing space, e.g. a C:
                        // drive of 500 bytes with 100 free becomes
                        // "Drive[C:]Size[500]FreeSpace[100] ".
                        listDrive = listDrive + "Drive[" + dName + "]Size[" + dTotal + "]FreeSpace[" + dSpace + "] ";
                    }
                }
            }
            catch (ManagementException)
            {
            }

            return listDrive;
        }

        public static long GetTotalStorage()
        {
            long totalHddBytes = 0;
            try
            {
                ManagementObjectSearcher mosCPUName = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk");
                foreach (ManagementObject mo in mosCPUName.Get())
                {
                    if (mo.Properties["Size"].Value != null)
                    {
                        // Sizes are summed as long byte counts, e.g. disks of 500000000000 and
                        // 250000000000 bytes give 750000000000.
                        totalHddBytes = totalHddBytes + long.Parse(mo.Properties["Size"].Value.ToString());
                    }
                }
            }
            catch (ManagementException)
            {
            }

            return totalHddBytes;
        }

        public static long GetFreeSpaceStorage()
        {
            long freeSpacePhysicalHddBytes = 0;
            try
            {
                ManagementObjectSearcher mosCPUName = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk");
                foreach (ManagementObject mo in mosCPUName.Get())
                {
                    // Filters on Size rather than FreeSpace, so the free total covers the same set
                    // of disks as GetTotalStorage.
                    if (mo.Properties["Size"].Value != null)
                    {
                        freeSpacePhysicalHddBytes = freeSpacePhysicalHddBytes + long.Parse(mo.Properties["FreeSpace"].Value.ToString());
                    }
                }
            }
            catch (ManagementException)
            {
            }

            return freeSpacePhysicalHddBytes;
        }

        public static long GetRam()
        {
            long ramTotalBytes = 0;
            try
            {
                ManagementObjectSearcher mosCPUName = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory");
                foreach (ManagementObject mo in mosCPUName.Get())
                {
                    // Sums Capacity over every memory module, e.g. two modules of 8589934592 bytes
                    // give 17179869184.
                    ramTotalBytes = ramTotalBytes + long.Parse(mo.Properties["Capacity"].Value.ToString());
                }
            }
            catch (ManagementException)
            {
            }

            return ramTotalBytes;
        }

        public static String GetActivePhysicalAddress()
        {
            String finalMacAddress = String.Empty;
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only interfaces that are Up are considered; among those that pass the filters,
                // the last one enumerated supplies the address.
                if (nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    // The three Description checks are case-sensitive substring matches, so an
                    // adapter is skipped only if its description contains one of the words with
                    // this exact casing.
                    if (nic.Description.Contains("Virtual"))
                        continue;
                    if (nic.Description.Contains("Pseudo"))
                        continue;
                    if (nic.Description.Contains("Bluetooth"))
                        continue;
                    // PhysicalAddress.ToString gives bare hex with no separators, e.g.
                    // "001A2B3C4D5E", unlike the colon form the next two methods return.
                    finalMacAddress = nic.GetPhysicalAddress().ToString();
                }
            }

            return finalMacAddress;
        }

        public static String GetEthernetPhysicalAddress()
        {
            String finalMacAddress = String.Empty;
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // Selects by interface type alone, without checking OperationalStatus, so an
                // Ethernet adapter that is down can still be reported.
                if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                {
                    if (nic.Description.Contains("Virtual"))
                        continue;
                    if (nic.Description.Contains("Pseudo"))
                        continue;
                    if (nic.Description.Contains("Bluetooth"))
                        continue;
                    String str = BitConverter.ToString(nic.GetPhysicalAddress().GetAddressBytes());
                    // BitConverter produces "00-1A-2B-3C-4D-5E", which becomes
                    // "00:1A:2B:3C:4D:5E"; an adapter with an empty address yields an empty
                    // string.
                    finalMacAddress = str.Replace("-", ":");
                }
            }

            return finalMacAddress;
        }

        public static String GetWirelessPhysicalAddress()
        {
            String finalMacAddress = String.Empty;
            foreach (System.Net.NetworkInformation.NetworkInterface nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                // Same filtering and colon formatting as the Ethernet lookup, applied to 802.11
                // wireless interfaces.
                if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211)
                {
                    if (nic.Description.Contains("Virtual"))
                        continue;
                    if (nic.Description.Contains("Pseudo"))
                        continue;
                    if (nic.Description.Contains("Bluetooth"))
                        continue;

                    String str = BitConverter.ToString(nic.GetPhysicalAddress().GetAddressBytes());
                    finalMacAddress = str.Replace("-", ":");
                }
            }

            return finalMacAddress;
        }

        public static String GetIPAddressV4()
        {
            string IP4Address = String.Empty;

            // Resolves the machine's own host name and keeps the last IPv4 address listed; a
            // resolution failure reaches the caller as an exception.
            foreach (IPAddress IPA in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (IPA.AddressFamily == AddressFamily.InterNetwork)
                {
                    // MapToIPv4 on an address that is already IPv4 returns the same address, so
                    // this is plain dotted-quad text.
                    IP4Address = IPA.MapToIPv4().ToString();
                }
            }

            return IP4Address;
        }

        public static String GetIPAddressV6()
        {
            string IP6Address = String.Empty;

            foreach (IPAddress IPA in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (IPA.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // The last IPv6 address wins; link-local addresses print with their scope
                    // suffix, e.g. "%12".
                    IP6Address = IPA.MapToIPv6().ToString();
                }
            }

            return IP6Address;
        }

        public static String GetScreenWidth()
        {
            // WorkArea is the primary display's area minus the taskbar, in WPF device-independent
            // units, formatted as a double with the current culture; e.g. 1920 physical pixels at
            // 125% scaling gives "1536".
            return System.Windows.SystemParameters.WorkArea.Width.ToString(); ;
        }

        public static String GetScreenHeight()
        {
            return System.Windows.SystemParameters.WorkArea.Height.ToString();
        }

        public static String GetCurrentSystemVolume()
        {
            // The default playback device is resolved once and cached; later calls reuse it.
            if (defaultPlaybackDevice == null)
            {
                var controller = new CoreAudioController();
                defaultPlaybackDevice = controller.DefaultPlaybackDevice;
            }

            if (defaultPlaybackDevice == null)
            {
                // With no default playback device, the volume is reported as "0" instead of
                // failing.
                return "0";
            }
            
            return defaultPlaybackDevice.Volume.ToString();
        }

        public static void SetSystemVolume(String volume)
        {
            if (defaultPlaybackDevice == null)
            {
                var controller = new CoreAudioController();
                defaultPlaybackDevice = controller.DefaultPlaybackDevice;
            }

            // Parsed with int.Parse, so "50" sets 50, while "50.5" or "" throws FormatException
            // before the device is touched.
            defaultPlaybackDevice.Volume = int.Parse(volume);
        }

        public static String GetDeviceInfo(string currentCampaignShowingUUID = null)
        {
            // Nested dictionaries serialize as nested JSON objects, e.g.
            // {"build":{"CPU_NAME":...},"network":{...},...,"platform":"windows"}.
            Dictionary<string, dynamic> deviceInfo = new Dictionary<string, dynamic>();
            Dictionary<string, dynamic> build = new Dictionary<string, dynamic>();
            Dictionary<string, dynamic> network = new Dictionary<string, dynamic>();
            Dictionary<string, dynamic> screen = new Dictionary<string, dynamic>();
            Dictionary<string, dynamic> memory = new Dictionary<string, dynamic>();
            Dictionary<string, dynamic> location = new Dictionary<string, dynamic>();

            // Each getter runs its own WMI query, so building this section makes seven separate
            // queries.
            build.Add("CPU_SERIALNO", GetCPUSerialNo());
            build.Add("CPU_MANUFACTURER", GetCPUManufacturer());
            build.Add("CPU_NAME", GetCPUName());
            build.Add("COMPUTER_MODEL", GetComputerModel());
            build.Add("OS_NAME", GetOSName());
            build.Add("OS_ARCHITECTURE", GetOSArchitecture());
            build.Add("GRAPHICCARD_NAME", GetGraphicCardName());

            // The wireless and Ethernet MACs use the colon form; an absent adapter leaves an empty
            // string.
            network.Add("MAC_WLAN0", GetWirelessPhysicalAddress());
            network.Add("MAC_ETH0", GetEthernetPhysicalAddress());
            network.Add("IPV4", GetIPAddressV4());
            network.Add("IPV6", GetIPAddressV6());

            screen.Add("width", GetScreenWidth());
            screen.Add("height", GetScreenHeight());

            // Raw byte counts are passed through UtilityHelper.FormatBytes before they are stored.
            memory.Add("total_internal_size", UtilityHelper.FormatBytes(GetTotalStorage()));
            memory.Add("free_internal_size", UtilityHelper.FormatBytes(GetFreeSpaceStorage()));
            // External storage is not measured; both external fields are always sent as empty
            // strings.
            memory.Add("total_external_size", "");
            memory.Add("free_external_size", "");
            memory.Add("ram", UtilityHelper.FormatBytes(GetRam()));

            // Coordinates and their update marker are taken from NorvaLixConfig as they are, not
            // computed here.
            location.Add("latitude", NorvaLixConfig.geoLatitude);
            location.Add("longitude", NorvaLixConfig.geoLongitude);
            location.Add("updated", NorvaLixConfig.geoLastUpdated);

            deviceInfo.Add("build", build);
            deviceInfo.Add("network", network);
            deviceInfo.Add("screen", screen);
            deviceInfo.Add("memory", memory);
            deviceInfo.Add("location", location);

            deviceInfo.Add("APP_VERSION", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            System.Console.WriteLine("APP VERSION: {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());

            // When the app was installed through ClickOnce, VERSION_NAME is the deployment's
            // current version; otherwise it is the literal "DEV".
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                var appDeploy = ApplicationDeployment.CurrentDeployment;
                deviceInfo.Add("VERSION_NAME", appDeploy.CurrentVersion.ToString());
                System.Console.WriteLine("VERSION NAME: {0}", appDeploy.CurrentVersion.ToString());
            }
            else
            {
                deviceInfo.Add("VERSION_NAME", "DEV");
                System.Console.WriteLine("VERSION NAME: DEV");
            }
            // May trigger the first default-device lookup and fill the cached
            // defaultPlaybackDevice.
            deviceInfo.Add("volume", GetCurrentSystemVolume());
            // volume_max, platform and is_root are fixed string constants.
            deviceInfo.Add("volume_max", "100");
            deviceInfo.Add("platform", "windows");
            deviceInfo.Add("is_root", "1");
            // playing_campaign appears in the JSON only when a UUID is passed; with the default
            // null, the key is left out.
            if (currentCampaignShowingUUID != null)
            {
                deviceInfo.Add("playing_campaign", currentCampaignShowingUUID);
            }

            // Dictionary.Add throws on a duplicate key, so each key above must stay unique for
            // serialization to be reached.
            return JsonConvert.SerializeObject(deviceInfo);
        }

        public static String CaptureCurrentScreen()
        {
            BitmapSource screenSource;
            string screenshotPath;
            JpegBitmapEncoder encoder;
            // System.Drawing.Bitmap is written out in full because the unqualified Bitmap in this
            // namespace binds to the empty NorvaLix.Helpers.Bitmap. Its size comes from the
            // player's configured screen size, and a zero or negative dimension makes the
            // constructor throw ArgumentException.
            using (System.Drawing.Bitmap screenBitmap = new System.Drawing.Bitmap(NorvaLixConfig.player.screen_size_width, NorvaLixConfig.player.screen_size_height))
            {
                using (System.Drawing.Graphics screenGraphics = System.Drawing.Graphics.FromImage(screenBitmap))
                {
                    // Copies from screen coordinate (0,0), the primary display's top-left corner,
                    // into the whole bitmap.
                    screenGraphics.CopyFromScreen(new System.Drawing.Point(0, 0), System.Drawing.Point.Empty, screenBitmap.Size);
                    // The BitmapSource is created inside the using blocks because the GDI bitmap
                    // is disposed when they end; it holds a copy, so the HBITMAP is deleted.
                    IntPtr screenHBitmap = screenBitmap.GetHbitmap();
                    // Int32Rect.Empty converts the whole bitmap, and FromEmptyOptions applies no
                    // scaling.
                    screenSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(screenHBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    DeleteObject(screenHBitmap);
                }
            }

            // The directory is concatenated directly, so SCREENSHOT_DIRECTORY must end with a path
            // separator. The name is a 14-digit timestamp plus ".JPG", so two captures within the
            // same second target the same file.
            screenshotPath = NorvaLixConfig.SCREENSHOT_DIRECTORY + DateTime.Now.ToString("yyyyMMddHHmmss") + ".JPG";
            encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(screenSource));
            // 100 is the top of the 1–100 JPEG quality range.
            encoder.QualityLevel = 100;
            // File.Create creates or truncates the file, and it throws if the directory does not
            // exist.
            using (FileStream stream = File.Create(screenshotPath))
            {
                encoder.Save(stream);
            }

            return screenshotPath;
        }
    }
}
