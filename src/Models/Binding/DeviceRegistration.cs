/*
 * Registration payload: a device identifier and the integer is_embedded_license.
 */
namespace NorvaLix.Models.Binding
{
    public class DeviceRegistration
    {
        public string device_id { get; set; }
        public int is_embedded_license { get; set; }
    }
}
