/*
 * Package record nested in DeviceVerification; it declares no members, so it carries no data.
 */
namespace NorvaLix.Models.Binding
{
    public class Package
    {
    }
}
