/*
 * Groups the business, package and player records with a string access token.
 */
namespace NorvaLix.Models.Binding
{
    public class DeviceVerification
    {
        public Business business { get; set; }
        public Package package { get; set; }
        public Player player { get; set; }
        public string access_token { get; set; }

    }
}
