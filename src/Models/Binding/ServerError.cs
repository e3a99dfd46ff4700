/*
 * Error code and detail strings; weather requests fill these with code "0001".
 */
namespace NorvaLix.Models.Binding
{
    public class ServerError
    {
        public string code { get; set; }
        public string detail { get; set; }
    }
}
