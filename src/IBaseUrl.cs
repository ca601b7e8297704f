/*
 * Contract with one method, Get, that returns a base URL string.
 */
namespace BrameBex
{
    public interface IBaseUrl
    { 
        string Get();
    }
}
