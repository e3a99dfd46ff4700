/*
 * Wraps two device calls to the REST API at NorvaLixConfig.API_HOSTNAME, one for registration and
 * one for verification. Both use the Ethernet MAC address, or the wireless one when the Ethernet
 * lookup returns an empty string. Each sends the address as a POST parameter and deserializes the
 * JSON reply into a typed response object.
 */
using RestSharp;
using RestSharp.Serialization.Json;
using NorvaLix.Helpers;
using NorvaLix.Models.RESTResponse;
using System.Threading.Tasks;

namespace NorvaLix.Models
{
    class CoreModel
    {
        /// <summary>
        /// getDeviceID สำหรับการไป Get Device ID ใหม่
        /// ใช้ REST API โดยใช้ MacAddress ในการ Register
        /// ถ้าผ่านจะได้ return DeviceID กลับมาตัว
        /// </summary>
        public static async Task<IRestResponse<DeviceRegistrationResp>> getDeviceID()
        {
            var client = new RestClient(NorvaLixConfig.API_HOSTNAME);
            var request = new RestRequest("index.php/api/service/V2/getNewDeviceIDWithCheckingEmbeddedLicense", Method.POST);
            // Registering JsonDeserializer for the wildcard content type makes RestSharp parse the
            // reply body as JSON, whatever Content-Type the server sends.
            client.AddHandler("*", new JsonDeserializer());
            string macAddress = (DeviceInfoHelper.GetEthernetPhysicalAddress().Equals("")) ? DeviceInfoHelper.GetWirelessPhysicalAddress() : DeviceInfoHelper.GetEthernetPhysicalAddress();
            request.AddParameter("mac_address", macAddress);
            // Awaiting ExecuteTaskAsync gives back the response object instead of throwing on HTTP
            // error codes, so callers have to check its status and Data.
            IRestResponse<DeviceRegistrationResp> data = await client.ExecuteTaskAsync<DeviceRegistrationResp>(request);
            return data;
        }

        /// <summary>
        /// verifyDeviceID สำหรับตรวจสอบ Device ID ตอน Login
        /// ใช้ REST API โดยใช้ DeviceID และ Mac Address
        /// </summary>
        public static async Task<IRestResponse<DeviceVerificationResp>> verifyDeviceID(string deviceID)
        {
            var client = new RestClient(NorvaLixConfig.API_HOSTNAME);
            var request = new RestRequest("index.php/api/service/V2/verifyDeviceID", Method.POST);
            client.AddHandler("*", new JsonDeserializer());
            string macAddress = (DeviceInfoHelper.GetEthernetPhysicalAddress().Equals("")) ? DeviceInfoHelper.GetWirelessPhysicalAddress() : DeviceInfoHelper.GetEthernetPhysicalAddress();
            request.AddParameter("device_id", deviceID);
            request.AddParameter("mac_address", macAddress);
            IRestResponse<DeviceVerificationResp> data = await client.ExecuteTaskAsync<DeviceVerificationResp>(request);
            return data;
        }
    }
}
