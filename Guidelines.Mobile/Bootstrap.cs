/*
 * Registers a factory that builds the notification registration service in the service container.
 */
using Guidelines.Mobile.Services;
using Guidelines.Mobile.Views;


namespace Guidelines.Mobile
{
    public static class Bootstrap
    {
        public static void Begin()
        {
            ServiceContainer.Register<INotificationRegistrationService>(() => new NotificationRegistrationService());
        }
    }
}
