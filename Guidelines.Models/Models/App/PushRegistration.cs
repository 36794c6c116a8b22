/*
 * Body posted to the server to register this device's push token.
 */
using Guidelines.Models.Enums;

namespace Guidelines.Models.Models.App
{
    public class PushRegistration
    {
        public AppPlatform AppPlatform { get; set; }
        public string RegistrationToken { get; set; }
    }
}
