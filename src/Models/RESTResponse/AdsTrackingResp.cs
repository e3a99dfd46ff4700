/*
 * Response holding an optional ServerError and the integer lastID.
 */
using NorvaLix.Models.Binding;

namespace NorvaLix.Models.RESTResponse
{
    class AdsTrackingResp
    {
        public ServerError error { get; set; }
        public int lastID { get; set; }
    }
}
