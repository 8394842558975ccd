/*
 * Declares capturing a Xamarin.Forms Element into a byte array, with the byte format left to each
 * implementation.
 */
namespace jalvivo.Interfaces
{
    public interface IElementSnapshot
    {
        byte[] Capture(Xamarin.Forms.Element element);
    }
}
