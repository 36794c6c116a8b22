/*
 * Contract for the app's on-device store of config, guidelines, categories, news, push
 * notifications and the user's own notes and favourites. In SqliteService, SetDatabaseVersion
 * picks the database file, so it belongs before InitializeAsync, which creates the tables in
 * whichever file is current.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Guidelines.Models.Models.App;

namespace Guidelines.Models.Interfaces
{
    /// <summary>
    /// The app's local store.
    /// </summary>
    public interface ISqliteService
    {
        void SetDatabaseVersion(string version);
        Task InitializeAsync();

        Task<AppConfig> GetAppConfigAsync();
        Task SaveAppConfigAsync(AppConfig appConfig);

        Task<List<AppGuideline>> GetAppGuidelinesAsync();
        /// <summary>
        /// In SqliteService, lists that come from a server replace the whole table, while notes and
        /// favourites are saved one row at a time.
        /// </summary>
        Task SaveAppGuidelinesAsync(List<AppGuideline> appGuidelines);
        Task<AppGuideline> GetAppGuidelineByIdAsync(int id);
        Task<AppGuideline> GetAppGuidelineByDjangoIdAsync(string djangoId);
        Task<AppGuideline> GetAppGuidelineByUrlAsync(string url);

        Task<List<AppGuidelineCategory>> GetAppGuidelineCategoriesAsync();
        Task SaveAppGuidelineCategoriesAsync(List<AppGuidelineCategory> appGuidelineCategories);

        Task<List<AppNote>> GetAppNotes();
        Task SaveAppNote(AppNote appNote);
        Task DeleteAppNote(AppNote appNote);

        Task<List<AppFavourite>> GetAppFavourites();
        Task SaveAppFavourite(AppFavourite appFavourite);
        Task DeleteAppFavourite(AppFavourite appFavourite);

        Task<List<AppNewsGroup>> GetAppNewsGroups();
        Task SaveAppNewsGroups(List<AppNewsGroup> appNewsGroups);
        Task<List<AppNewsItem>> GetAppNewsItems(int appNewsGroupId);
        /// <summary>
        /// Stores the items under the given group and drops that group's earlier items.
        /// </summary>
        Task SaveAppNewsItems(List<AppNewsItem> appNewsItems, int appNewsGroupId);

        Task<List<AppPushNotification>> GetAppPushNotifications();
        Task SaveAppPushNotifications(List<AppPushNotification> appPushNotifications);
    }
}
