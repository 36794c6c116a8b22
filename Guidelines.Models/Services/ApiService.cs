using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Guidelines.Models.Enums;
using Guidelines.Models.Models.App;
using Newtonsoft.Json;

namespace Guidelines.Models.Services
{
    /// <summary>
    /// An answer from the server: Success with the parsed body, or Error for no server, a non-2xx
    /// status or a body that does not parse.
    /// </summary>
    public class ApiResponse<T>
    {
        public ResponseStatus Status { get; set; }
        public T Content { get; set; }
    }

    /// <summary>
    /// Client of the content server and the news server. Every call carries the package id:
    /// GET {BaseApiUrl}app/config, app/updatecheck, app/notifications, app/calculatortests,
    /// POST app/push/register, and GET {BaseNewsApiUrl}groups and groups/{id}/items.
    /// </summary>
    public class ApiService
    {
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// The package id of the app, sent with every call.
        /// </summary>
        public static string BundleId { get; set; }

        /// <summary>
        /// The content server's address.
        /// </summary>
        public static string BaseApiUrl { get; set; } = "http://app.prescribing-guidance.example/api/";

        public Task<ApiResponse<AppUpdate>> GetAppConfigAsync() => GetAsync<AppUpdate>(BaseApiUrl + "app/config");

        public Task<ApiResponse<AppUpdateCheck>> GetAppUpdateCheckAsync() => GetAsync<AppUpdateCheck>(BaseApiUrl + "app/updatecheck");

        public Task<ApiResponse<List<AppPushNotification>>> GetAppNotifcationsAsync() => GetAsync<List<AppPushNotification>>(BaseApiUrl + "app/notifications");

        public Task<ApiResponse<List<CalculatorTestCase>>> GetCalculatorTestsAsync() => GetAsync<List<CalculatorTestCase>>(BaseApiUrl + "app/calculatortests");

        public Task<ApiResponse<List<AppNewsGroup>>> GetAppNewsGroupsAsync(string baseNewsApiUrl) => GetAsync<List<AppNewsGroup>>(baseNewsApiUrl + "groups");

        public Task<ApiResponse<List<AppNewsItem>>> GetAppNewsItemsAsync(string baseNewsApiUrl, int appNewsGroupId) => GetAsync<List<AppNewsItem>>($"{baseNewsApiUrl}groups/{appNewsGroupId}/items");

        public Task<ApiResponse<object>> PushRegister(PushRegistration pushRegistration) =>
            SendAsync<object>(HttpMethod.Post, BaseApiUrl + "app/push/register", JsonConvert.SerializeObject(pushRegistration));

        private Task<ApiResponse<T>> GetAsync<T>(string url) => SendAsync<T>(HttpMethod.Get, url, null);

        private async Task<ApiResponse<T>> SendAsync<T>(HttpMethod method, string url, string jsonBody)
        {
            try
            {
                var request = new HttpRequestMessage(method, $"{url}?bundleId={Uri.EscapeDataString(BundleId ?? string.Empty)}");
                if (jsonBody != null)
                    request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

                using (var response = await _httpClient.SendAsync(request))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        return new ApiResponse<T> { Status = ResponseStatus.Error };

                    return new ApiResponse<T> { Status = ResponseStatus.Success, Content = JsonConvert.DeserializeObject<T>(body) };
                }
            }
            catch (Exception)
            {
                return new ApiResponse<T> { Status = ResponseStatus.Error };
            }
        }
    }
}
