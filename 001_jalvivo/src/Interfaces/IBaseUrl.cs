/*
 * Declares one parameterless Get call that returns a string, with the value left to each
 * implementation.
 */
namespace jalvivo.Interfaces
{
    public interface IBaseUrl
    {
        string Get();
    }
}
