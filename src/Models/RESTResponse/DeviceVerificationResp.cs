/*
 * Envelope pairing an integer status and an optional ServerError with a DeviceVerification
 * payload.
 */
using NorvaLix.Models.Binding;

namespace NorvaLix.Models.RESTResponse
{
    public class DeviceVerificationResp
    {
        public int status { get; set; }
        public ServerError error { get; set; }
        public DeviceVerification data { get; set; }
    }
}
