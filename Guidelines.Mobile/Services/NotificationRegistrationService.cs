/*
 * Registers a device push token through ApiService and caches it in secure storage, so that a
 * later call can tell whether the token changed. RegisterDeviceAsync compares the new token with
 * the cached one and calls DeregisterDeviceAsync when they differ. It then sends the registration
 * and caches the token only on a success response. DeregisterDeviceAsync removes the cached token
 * locally and does nothing when none is stored.
 */
using Guidelines.Models.Enums;
using Guidelines.Models.Models.App;
using Guidelines.Models.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Guidelines.Mobile.Services
{
    public interface INotificationRegistrationService
    {
        Task DeregisterDeviceAsync();
        Task RegisterDeviceAsync(string tokenId, AppPlatform appPlatform);
    }

    public class NotificationRegistrationService : INotificationRegistrationService
    {
        public NotificationRegistrationService()
        {
        }

        public async Task RegisterDeviceAsync(string tokenId, AppPlatform appPlatform)
        {
            var cachedDeviceToken = await SecureStorage.GetAsync(Config.CachedDeviceTokenKey).ConfigureAwait(false);

            // A first registration, with no cached token, skips deregistration, and so does a
            // repeat of the same token; the registration request is sent in every case.
            if (cachedDeviceToken != null && cachedDeviceToken != tokenId)
            {
                // Deregister if we previously had a registration and the token is changing.
                await DeregisterDeviceAsync();
            }

            var registration = new PushRegistration{AppPlatform = appPlatform, RegistrationToken = tokenId };
            var result = await new ApiService().PushRegister(registration);
            // Any status other than Success leaves the old cache entry, or no entry, in place, so
            // the next call compares against that.
            if(result.Status == ResponseStatus.Success)            
                await SecureStorage.SetAsync(Config.CachedDeviceTokenKey, tokenId);
        }

        public async Task DeregisterDeviceAsync()
        {
            var cachedDeviceToken = await SecureStorage.GetAsync(Config.CachedDeviceTokenKey).ConfigureAwait(false);

            if (cachedDeviceToken == null)
            {
                return;
            }

            SecureStorage.Remove(Config.CachedDeviceTokenKey);
        }
    }
}
