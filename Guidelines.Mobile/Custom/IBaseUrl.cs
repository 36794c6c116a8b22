/*
 * Contract whose one member, Get, returns a string.
 */
using Guidelines.Models.Services;

namespace Guidelines.Mobile.Custom
{
    public interface IBaseUrl
    {
        string Get();
    }
}
