/*
 * An empty class with no members; inside NorvaLix.Helpers its name hides System.Drawing.Bitmap.
 */
namespace NorvaLix.Helpers
{
    class Bitmap
    {
    }
}
