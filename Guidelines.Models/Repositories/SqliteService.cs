/*
 * Implements the store on sqlite-net's async connection. The connection is opened lazily on a file
 * under local application data whose name comes from the database version. Server-fed tables are
 * replaced whole inside one transaction each. Notes and favourites are inserted or updated
 * according to their Id, and news items are replaced one group at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Guidelines.Models.Interfaces;
using Guidelines.Models.Models.App;
using SQLite;

namespace Guidelines.Models.Repositories
{
    /// <summary>
    /// The local store on SQLite, one database file per database version, so each build starts
    /// with an empty database of its own.
    /// </summary>
    public class SqliteService : ISqliteService
    {
        private string _databaseVersion = "1";
        private SQLiteAsyncConnection _connection;

        private SQLiteAsyncConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                    // Any character that is not a letter or digit becomes an underscore, so
                    // "2.1-b" opens guidelines_2_1_b.db3. Versions such as "2.1" and "2-1"
                    // therefore map to the same file.
                    var version = string.Concat(_databaseVersion.Select(c => char.IsLetterOrDigit(c) ? c : '_'));
                    _connection = new SQLiteAsyncConnection(Path.Combine(folder, $"guidelines_{version}.db3"));
                }
                return _connection;
            }
        }

        public void SetDatabaseVersion(string version)
        {
            // A blank or null version falls back to "1". Clearing the connection makes the next
            // access open the new file, whose tables exist only once InitializeAsync runs again.
            _databaseVersion = string.IsNullOrWhiteSpace(version) ? "1" : version;
            _connection = null;
        }

        public async Task InitializeAsync()
        {
            // AppConfig's screen lists are marked Ignore, so its table holds only the fields
            // declared on AppConfigDto; the lists survive only inside AppConfigJson.
            await Connection.CreateTablesAsync(CreateFlags.None, typeof(AppConfig), typeof(AppGuideline), typeof(AppGuidelineCategory),
                typeof(AppNote), typeof(AppFavourite), typeof(AppNewsGroup), typeof(AppNewsItem), typeof(AppPushNotification));
        }

        /// <summary>
        /// Returns null when no config has been saved yet, as on a fresh database file.
        /// </summary>
        public async Task<AppConfig> GetAppConfigAsync() => await Connection.Table<AppConfig>().FirstOrDefaultAsync();

        /// <summary>
        /// Replacing the whole table keeps at most one config row, which is what
        /// GetAppConfigAsync's first-row read relies on.
        /// </summary>
        public async Task SaveAppConfigAsync(AppConfig appConfig) => await ReplaceAllAsync(new List<AppConfig> { appConfig });

        public async Task<List<AppGuideline>> GetAppGuidelinesAsync() => await Connection.Table<AppGuideline>().ToListAsync();

        public async Task SaveAppGuidelinesAsync(List<AppGuideline> appGuidelines) => await ReplaceAllAsync(appGuidelines);

        /// <summary>
        /// These lookups return null when no row matches.
        /// </summary>
        public async Task<AppGuideline> GetAppGuidelineByIdAsync(int id) => await Connection.Table<AppGuideline>().FirstOrDefaultAsync(x => x.Id == id);

        public async Task<AppGuideline> GetAppGuidelineByDjangoIdAsync(string djangoId) => await Connection.Table<AppGuideline>().FirstOrDefaultAsync(x => x.DjangoId == djangoId);

        public async Task<AppGuideline> GetAppGuidelineByUrlAsync(string url) => await Connection.Table<AppGuideline>().FirstOrDefaultAsync(x => x.Url == url);

        public async Task<List<AppGuidelineCategory>> GetAppGuidelineCategoriesAsync() => await Connection.Table<AppGuidelineCategory>().ToListAsync();

        public async Task SaveAppGuidelineCategoriesAsync(List<AppGuidelineCategory> appGuidelineCategories) => await ReplaceAllAsync(appGuidelineCategories);

        public async Task<List<AppNote>> GetAppNotes() => await Connection.Table<AppNote>().ToListAsync();

        /// <summary>
        /// Notes and favourites use AutoIncrement keys, so Id 0 marks an unsaved object.
        /// </summary>
        public async Task SaveAppNote(AppNote appNote) => await InsertOrUpdateAsync(appNote, appNote.Id);

        /// <summary>
        /// Deletion goes by primary key, so only the Id of the passed object matters.
        /// </summary>
        public async Task DeleteAppNote(AppNote appNote) => await Connection.DeleteAsync(appNote);

        public async Task<List<AppFavourite>> GetAppFavourites() => await Connection.Table<AppFavourite>().ToListAsync();

        public async Task SaveAppFavourite(AppFavourite appFavourite) => await InsertOrUpdateAsync(appFavourite, appFavourite.Id);

        public async Task DeleteAppFavourite(AppFavourite appFavourite) => await Connection.DeleteAsync(appFavourite);

        public async Task<List<AppNewsGroup>> GetAppNewsGroups() => await Connection.Table<AppNewsGroup>().ToListAsync();

        public async Task SaveAppNewsGroups(List<AppNewsGroup> appNewsGroups) => await ReplaceAllAsync(appNewsGroups);

        public async Task<List<AppNewsItem>> GetAppNewsItems(int appNewsGroupId) => await Connection.Table<AppNewsItem>().Where(x => x.AppNewsGroupId == appNewsGroupId).ToListAsync();

        public async Task SaveAppNewsItems(List<AppNewsItem> appNewsItems, int appNewsGroupId)
        {
            await Connection.RunInTransactionAsync(db =>
            {
                // Deleting the group's rows first removes items the server no longer lists.
                db.Execute("DELETE FROM AppNewsItem WHERE AppNewsGroupId = ?", appNewsGroupId);
                // Stamping the group Id ties every inserted row to this group, whatever the server
                // sent in that field.
                appNewsItems.ForEach(x => x.AppNewsGroupId = appNewsGroupId);
                // OR REPLACE lets an item whose Id already sits under another group overwrite that
                // row, where a plain insert would hit the primary key.
                db.InsertAll(appNewsItems, "OR REPLACE");
            });
        }

        public async Task<List<AppPushNotification>> GetAppPushNotifications() => await Connection.Table<AppPushNotification>().ToListAsync();

        public async Task SaveAppPushNotifications(List<AppPushNotification> appPushNotifications) => await ReplaceAllAsync(appPushNotifications);

        /// <summary>
        /// Replaces every row of the table with the given list.
        /// </summary>
        private async Task ReplaceAllAsync<T>(List<T> items)
        {
            // Delete and insert share one transaction, so an insert that throws, such as one with
            // a duplicate Id in the list, rolls back and leaves the old rows in place.
            await Connection.RunInTransactionAsync(db =>
            {
                // An empty list leaves the table empty.
                db.DeleteAll<T>();
                db.InsertAll(items);
            });
        }

        private async Task InsertOrUpdateAsync(object item, int id)
        {
            // AutoIncrement keys start at 1, so zero can only mean a row not yet inserted.
            if (id == 0)
                await Connection.InsertAsync(item);
            else
                await Connection.UpdateAsync(item);
        }
    }
}
