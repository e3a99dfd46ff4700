/*
 * Envelope pairing an integer status and an optional ServerError with a DeviceRegistration
 * payload.
 */
using NorvaLix.Models.Binding;

namespace NorvaLix.Models.RESTResponse
{
    public class DeviceRegistrationResp
    {
        public int status { get; set; }
        public ServerError error { get; set; }
        public DeviceRegistration data { get; set; }
    }
}
