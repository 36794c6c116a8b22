/*
 * Exercises the app's storage, HTML preparation and API client against real backends instead of
 * mocks. Each SqliteService test gets its own store through NewStore, which points XDG_DATA_HOME
 * at a fresh temp folder and initializes the store. The storage tests check that saves replace
 * rows wholesale or per group, and that notes and favourites change by key. The HTML tests check
 * heading ids and menu JSON. The API test starts the Server process from StandIn and changes the
 * static BaseApiUrl and BundleId between calls.
 */
using Guidelines.Models.Enums;
using Guidelines.Models.Models.App;
using Guidelines.Models.Repositories;
using Guidelines.Models.Services;
using Newtonsoft.Json;
using Xunit;

namespace Guidelines.Tests
{
    public class SqliteServiceTests
    {
        /// <summary>
        /// XDG_DATA_HOME is set before the store is constructed. SetDatabaseVersion runs before
        /// InitializeAsync, and the test with the new database version shows that the version picks
        /// which data set is opened. Wait blocks so the store is ready when it is returned.
        /// </summary>
        static SqliteService NewStore(string version)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", StandIn.NewFolder());
            var store = new SqliteService();
            store.SetDatabaseVersion(version);
            store.InitializeAsync().Wait();
            return store;
        }

        [Fact]
        public async Task SavingAListReplacesTheEarlierRowsAndLookupsFindByIdDjangoIdAndUrl()
        {
            // A version string with spaces and parentheses is expected to work as well as a bare
            // "1".
            var store = NewStore("1.0 (7)");
            await store.SaveAppGuidelinesAsync(new List<AppGuideline> { new AppGuideline { Id = 1, DjangoId = "101" }, new AppGuideline { Id = 2 } });
            await store.SaveAppGuidelinesAsync(new List<AppGuideline> { new AppGuideline { Id = 3, DjangoId = "103", Url = "https://x.example/guidelines/a/" } });
            await store.SaveAppConfigAsync(new AppConfig { AppUsername = "a", AppConfigJson = "{}" });
            // Config is a single row, so the later save for "b" replaces the one for "a".
            await store.SaveAppConfigAsync(new AppConfig { AppUsername = "b", AppConfigJson = "{}" });

            Assert.Equal(new[] { 3 }, (await store.GetAppGuidelinesAsync()).Select(x => x.Id));
            Assert.Equal("b", (await store.GetAppConfigAsync()).AppUsername);
            Assert.Equal(3, (await store.GetAppGuidelineByIdAsync(3)).Id);
            Assert.Null(await store.GetAppGuidelineByIdAsync(1));
            Assert.Equal(3, (await store.GetAppGuidelineByDjangoIdAsync("103")).Id);
            Assert.Equal(3, (await store.GetAppGuidelineByUrlAsync("https://x.example/guidelines/a/")).Id);
        }

        [Fact]
        public async Task NewsItemsAreReplacedPerGroup()
        {
            var store = NewStore("1");
            await store.SaveAppNewsItems(new List<AppNewsItem> { new AppNewsItem { Id = 1 }, new AppNewsItem { Id = 2 } }, 10);
            await store.SaveAppNewsItems(new List<AppNewsItem> { new AppNewsItem { Id = 3 } }, 20);
            // Saving again for group 10 drops Ids 1 and 2 but leaves group 20's Id 3 untouched.
            await store.SaveAppNewsItems(new List<AppNewsItem> { new AppNewsItem { Id = 4 } }, 10);

            Assert.Equal(new[] { 4 }, (await store.GetAppNewsItems(10)).Select(x => x.Id));
            Assert.Equal(new[] { 3 }, (await store.GetAppNewsItems(20)).Select(x => x.Id));
        }

        [Fact]
        public async Task NotesAndBookmarksInsertUpdateAndDeleteByKey()
        {
            var store = NewStore("1");
            var note = new AppNote { GuidelineId = 5, Note = "first" };
            await store.SaveAppNote(note);
            await store.SaveAppNote(new AppNote { GuidelineId = 6, Note = "other" });
            note.Note = "second";
            // Saving the same object again updates its row instead of adding one. The expected
            // order "second", "other" shows the note keeps its original place.
            await store.SaveAppNote(note);
            await store.SaveAppFavourite(new AppFavourite { GuidelineId = 5 });
            var bookmark = new AppFavourite { GuidelineId = 6 };
            await store.SaveAppFavourite(bookmark);
            // Deleting removes only the GuidelineId 6 favourite, leaving 5.
            await store.DeleteAppFavourite(bookmark);

            var notes = await store.GetAppNotes();
            Assert.Equal(new[] { "second", "other" }, notes.Select(x => x.Note));
            // notes[0] is the GuidelineId 5 note, so only 6 remains afterwards.
            await store.DeleteAppNote(notes[0]);
            Assert.Equal(new[] { 6 }, (await store.GetAppNotes()).Select(x => x.GuidelineId));
            Assert.Equal(new[] { 5 }, (await store.GetAppFavourites()).Select(x => x.GuidelineId));
        }

        [Fact]
        public async Task ANewDatabaseVersionStartsEmpty()
        {
            var store = NewStore("1");
            await store.SaveAppConfigAsync(new AppConfig { AppConfigJson = "{}" });
            store.SetDatabaseVersion("2");
            // After switching to version "2" and initializing, the store opens an empty data set.
            await store.InitializeAsync();
            Assert.Null(await store.GetAppConfigAsync());
            // Switching back without InitializeAsync finds the earlier config again, so each
            // version keeps its own data.
            store.SetDatabaseVersion("1");
            Assert.NotNull(await store.GetAppConfigAsync());
        }
    }

    public class HTMLDocumentServiceTests
    {
        [Fact]
        public void HeadingsGetIdsAndMenuItemsThatScrollToThem()
        {
            var guideline = new AppGuideline { Content = "<h2>Dose &amp; route</h2><p>x</p><h3 id=\"renal\" class=\"c\">Renal <b>impairment</b></h3>" };
            HTMLDocumentService.PrepareGuidelineHtml(guideline);

            // The h2 with no id gets "section-1". The h3 keeps its own id and class, and the rest
            // of the markup is unchanged.
            Assert.Equal("<h2 id=\"section-1\">Dose &amp; route</h2><p>x</p><h3 id=\"renal\" class=\"c\">Renal <b>impairment</b></h3>", guideline.Content);
            var items = JsonConvert.DeserializeObject<List<AppGuidelineMenuItem>>(guideline.MenuItemsJson);
            // Menu names are the heading text with entities decoded and inner tags removed, so
            // "Dose &amp; route" becomes "Dose & route".
            Assert.Equal(new[] { "Dose & route", "Renal impairment" }, items.Select(x => x.Name));
            // The script targets the heading's id, here the existing "renal".
            Assert.Equal("document.getElementById(\"renal\").scrollIntoView();", items[1].NavigateJavascript);
        }

        [Fact]
        public void NoHeadingsGiveNoMenuItems()
        {
            var guideline = new AppGuideline { Content = "<p>Plain</p>" };
            HTMLDocumentService.PrepareGuidelineHtml(guideline);
            // With no headings, MenuItemsJson is still an empty JSON list rather than null.
            Assert.Empty(JsonConvert.DeserializeObject<List<AppGuidelineMenuItem>>(guideline.MenuItemsJson));
        }
    }

    public class ApiServiceTests
    {
        [Fact]
        public async Task CallsGiveTheSuccessStatusOnlyForAKnownPackageOnARunningServer()
        {
            // Server copies the data folder and waits for "listening on". using kills the process
            // at the end.
            using var server = StandIn.Server();
            // BaseApiUrl and BundleId are static, so the changes below affect every later
            // ApiService instance.
            ApiService.BaseApiUrl = server.Url + "/";
            ApiService.BundleId = "uk.co.renlarix.guidelines.mobile";
            var config = await new ApiService().GetAppConfigAsync();
            Assert.Equal(ResponseStatus.Success, config.Status);
            Assert.Equal("clinician", config.Content.AppConfig.AppUsername);
            // The news URL is built from the server's own address and the package name.
            Assert.Equal($"{server.Url}/news/uk.co.renlarix.guidelines.mobile/", config.Content.AppConfig.BaseNewsApiUrl);
            Assert.Equal(ResponseStatus.Success, (await new ApiService().PushRegister(new PushRegistration { RegistrationToken = "abc" })).Status);
            Assert.Equal(ResponseStatus.Error, (await new ApiService().PushRegister(new PushRegistration())).Status);

            ApiService.BundleId = "uk.co.unknown";
            Assert.Equal(ResponseStatus.Error, (await new ApiService().GetAppConfigAsync()).Status);

            // FreeUrl stops listening on the port right after probing it, so the call finds
            // nothing there and returns Error.
            ApiService.BaseApiUrl = StandIn.FreeUrl() + "/";
            Assert.Equal(ResponseStatus.Error, (await new ApiService().GetAppUpdateCheckAsync()).Status);
        }
    }
}
