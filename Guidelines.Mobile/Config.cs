/*
 * Holds static string keys shared across the mobile app.
 */
namespace Guidelines.Mobile
{
    public static class Config
    {

        public static string CachedDeviceTokenKey = "cached_device_token";
        public static string LastNotifcationId = "last_notifcation_id";

    }
}
