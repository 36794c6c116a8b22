/*
 * Runs the whole app as a person would: StandIn.Run or StandIn.Device starts it against a server
 * URL and a home folder and feeds it typed commands. Each command is echoed as a "> " line,
 * followed by the screens, lists, alerts and console lines it caused. Tests in the "phone"
 * collection share one SignedInPhone, with its server and its Run and NewHome helpers. Tests that
 * edit server data or need a fresh sign-in start their own StandIn.Server and StandIn.NewFolder
 * instead. After cuts the transcript at a chosen command, so an assertion sees only what followed
 * it.
 */
using Xunit;

namespace Guidelines.Tests
{
    /// <summary>
    /// One test a job, run as a person runs it: the device stand-in starts the
    /// real App against the server stand-in and is fed the commands a person types.
    /// </summary>
    [Collection("phone")]
    public class JobTests
    {
        /// <summary>
        /// Supplied by xUnit from the "phone" collection, so every test in this class gets the same
        /// instance.
        /// </summary>
        readonly SignedInPhone _phone;

        public JobTests(SignedInPhone phone) => _phone = phone;

        /// <summary>
        /// What the device printed from a command on: its last use, or its nth.
        /// </summary>
        static string After(string output, string command, int nth = 0)
        {
            // With nth 0 the last echo is used. The trailing newline stops "link 1" from matching
            // "link 12". If the command never appears, the index is -1 and Substring throws, which
            // fails the test.
            var index = output.LastIndexOf("> " + command + "\n");
            // nth counts from the start and begins at 1: each pass finds the next echo after the
            // previous one. With three presses of Sign In, nth 1 is the first press and nth 2 the
            // second.
            if (nth > 0)
                for (int i = 0, from = 0; i < nth; i++, from = index + 1)
                    index = output.IndexOf("> " + command + "\n", from);
            return output.Substring(index);
        }

        [Fact]
        public void FirstStartDownloadsThenRetryWorksOnceTheServerIsBack()
        {
            // No server is started on this URL until below, so the first download fails and the
            // app offers Retry.
            var url = StandIn.FreeUrl();
            using var device = StandIn.Device(url, StandIn.NewFolder());
            device.WaitFor("button: Retry");
            Assert.Contains("An error has occured", device.Output);
            // Started on the URL the device already uses, so the next Retry reaches it.
            using var server = StandIn.Server(url);
            device.Send("press Retry");
            var output = device.End();
            Assert.Contains("== LoginPage", After(output, "press Retry"));
        }

        [Fact]
        public void SignInChecksTheStoredCredentials()
        {
            // Three attempts: empty fields, then an unknown user, then clinician with password
            // handbook, which signs in.
            var output = StandIn.Run(_phone.Server.Url, StandIn.NewFolder(),
                "press Sign In", "ok",
                "type EntryUsername someone", "type EntryPassword handbookcalctest", "press Sign In", "ok",
                "type EntryUsername clinician", "type EntryPassword handbook", "press Sign In", "menu");
            // nth 1 is the first press, made with both fields empty.
            Assert.Contains("alert: Login Failed", After(output, "press Sign In", 1));
            Assert.Contains("alert: Login Failed", After(output, "type EntryPassword handbookcalctest"));
            var menu = After(output, "menu");
            Assert.Contains("[menu_home] | Home", menu);
            // With password handbook the menu has no Calculator Tests entry.
            // CalculatorTestsReportMismatchesAndCopy signs the same user in with handbookcalctest
            // and gets one.
            Assert.DoesNotContain("Calculator Tests", menu);
        }

        [Fact]
        public void LaterStartGoesStraightToHome()
        {
            var output = _phone.Run();
            // Output before the first screen header is skipped, so the first screen shown must be
            // the home page.
            Assert.StartsWith("== HomePage", output.Substring(output.IndexOf("==")));
            Assert.DoesNotContain("LoginPage", output);
        }

        [Fact]
        public void MenuListsScreensWithIconsAndOpensThem()
        {
            var home = _phone.NewHome();
            // Uses a fresh home folder from the shared phone. Tap numbers are menu positions, so 3
            // opens search and 9 opens an external link.
            var output = StandIn.Run(_phone.Server.Url, home, "menu", "tap 3", "menu", "tap 9");
            var token = File.ReadAllText(Path.Combine(home, ".push-token"));
            var menu = After(output, "menu");
            Assert.Contains("1. [menu_home] | Home", menu);
            Assert.Contains("2. [menu_handbook] | Therapeutics Handbook", menu);
            Assert.Contains("8. [menu_calculator] | Calculators", menu);
            Assert.Contains("10. [menu_other] | About the Handbook", menu);
            // The footer shows the first ten characters of the push token the app wrote to the
            // home folder.
            Assert.Contains($"footer: App Id: {token.Substring(0, 10)}", menu);
            Assert.Contains("== SearchPage", After(output, "tap 3"));
            Assert.Contains("open: https://formulary.example/", After(output, "tap 9"));
        }

        [Fact]
        public void HomePageIsBuiltFromTheTemplatesAndItsLinksWork()
        {
            var output = _phone.Run("link guidelinesapp://navigate=Nowhere", "link guidelinesapp://navigatebyscreenname=Nowhere",
                "link 9", "press ToolbarItemBookmark", "ok", "back", "link 2", "back", "link 6", "back", "link 13");
            Assert.Contains("bar: #FF00B65B", output);
            // A link to an unknown screen is expected to leave the app on the home page, whose
            // header is printed straight after the command.
            Assert.StartsWith("> link guidelinesapp://navigate=Nowhere\n== HomePage", After(output, "link guidelinesapp://navigate=Nowhere"));
            Assert.StartsWith("> link guidelinesapp://navigatebyscreenname=Nowhere\n== HomePage", After(output, "link guidelinesapp://navigatebyscreenname=Nowhere"));
            Assert.Contains("[link 1: [image home_handbook.png]Therapeutics Handbook -> guidelinesapp://navigate=Guidelines]", output);
            Assert.Contains("[link 5: [image home_updates.png]Medicines Updates -> guidelinesapp://navigate=NewsFeed]", output);
            Assert.Contains("Sepsis pathway updated", output);
            Assert.Contains("1 [link 3: [image home_bookmark.png]Bookmarks", output);
            Assert.Contains("Use the early warning score.", After(output, "link 9"));
            Assert.Contains("== SearchPage", After(output, "link 2"));
            Assert.Contains("== NotificationsPage", After(output, "link 6"));
            Assert.Contains("open: https://guidance-portal.example/", After(output, "link 13"));
        }

        [Fact]
        public void HomePageWithoutATemplateSaysTheConfigIsInvalid()
        {
            using var server = StandIn.Server();
            // Renames the template in this test's own server data, leaving _phone.Server
            // untouched, so the home page has no matching template.
            server.EditData("config.json", "\"Home - Highlight Box\"", "\"Home - Highlight\"");
            var output = StandIn.Run(server.Url, StandIn.NewFolder(), "type EntryUsername clinician", "type EntryPassword handbook", "press Sign In", "menu", "tap 1");
            Assert.Contains("== HomePage\nbar: #FF00B65B\nweb:\n  App Config invaid, please contact support.", After(output, "tap 1"));
        }

        [Fact]
        public void UpdateCheckOffersTheUpdateThenShowsANewNotificationOnce()
        {
            using var server = StandIn.Server();
            var home = StandIn.NewFolder();
            // The first run only signs in. The edits below then raise LastUpdatedId, change the
            // highlight text and put a notification with Id 3 at the front of the list.
            StandIn.Run(server.Url, home, "type EntryUsername clinician", "type EntryPassword handbook", "press Sign In");
            server.EditData("config.json", "\"LastUpdatedId\": 1", "\"LastUpdatedId\": 2");
            server.EditData("config.json", "Sepsis pathway updated", "Asthma pathway updated");
            server.EditData("notifications.json", "[", "[ { \"Id\": 3, \"Name\": \"Pump recall\", \"Content\": \"Recall.\", \"SendDate\": \"2026-12-10T08:00:00\" },");

            // The second run answers yes to the update prompt and is expected to land on the
            // notifications list with the new item first.
            var output = StandIn.Run(server.Url, home, "yes");
            Assert.Contains("alert: Update Available", output);
            Assert.Contains("1. Pump recall", After(output, "yes"));
            // A third run must show the new text without asking again or reopening notifications,
            // so the update prompt and the new notification each appear once.
            var later = StandIn.Run(server.Url, home, "back");
            Assert.Contains("Asthma pathway updated", later);
            Assert.DoesNotContain("Update Available", later);
            Assert.DoesNotContain("NotificationsPage", later);
        }

        [Fact]
        public void BrowseCategoriesAndVisibleGuidelinesInOrder()
        {
            // The last tap 2 opens Acute Kidney Injury, whose content is checked below.
            var output = _phone.Run("link 1", "tap 2", "tap 2");
            Assert.Contains("1. Infection | [arrow_white]\n  2. Medicine", After(output, "link 1"));
            var list = After(output, "tap 2");
            // Matched against the whole transcript. The trailing ">" means the next command
            // follows straight after the second item, so the list has exactly two entries.
            Assert.Contains("== GuidelineListPage \"Medicine\"\nlist:\n  1. Asthma | [arrow_white]\n  2. Acute Kidney Injury | [arrow_white]\n>", output);
            Assert.DoesNotContain("Archived", output);
            Assert.Contains("Check creatinine against the baseline.", list);
        }

        [Fact]
        public void GuidelineContentsFontAndLinks()
        {
            // These links are inside the Acute Kidney Injury guideline. Link 7 is left out because
            // it opens fluids.pdf, which only PdfLinkOpensTheFileFromTheDocumentsFolder writes.
            // Links 12 to 14 open outside the app, so no back follows them.
            var output = _phone.Run("link 1", "tap 2", "tap 2", "press ToolbarItemContents", "tap 2", "press ToolbarItemFont",
                "link 1", "back", "link 2", "back", "link 3", "back", "link 4", "back", "link 5", "back", "link 6", "back",
                "link 8", "back", "link 9", "back", "link 10", "back", "link 11", "back", "link 12", "link 13", "link 14");
            Assert.Contains("1. Assessment", After(output, "press ToolbarItemContents"));
            // After takes the last tap 2, the one made in the contents list, and expects a scroll
            // to that section.
            Assert.Contains("script: document.getElementById(\"section-2\").scrollIntoView();", After(output, "tap 2"));
            Assert.Contains("script: document.body.style.fontSize = '110%'", output);
            Assert.Contains("Salbutamol", After(output, "link 1"));
            Assert.Contains("early warning score", After(output, "link 2"));
            Assert.Contains("early warning score", After(output, "link 3"));
            Assert.Contains("CURB-65", After(output, "link 4"));
            Assert.Contains("CURB-65", After(output, "link 5"));
            Assert.Contains("early warning score", After(output, "link 6"));
            Assert.Contains("[image /media/uploads/chart.png]", After(output, "link 8"));
            Assert.Contains("== CreatinineCalulatorInputPage", After(output, "link 9"));
            Assert.Contains("== GentamicinCalculatorInputPage", After(output, "link 10"));
            Assert.Contains("== VancomycinCalculatorInputPage", After(output, "link 11"));
            Assert.Contains("open: https://www.renal-association.example/aki", After(output, "link 12"));
            Assert.Contains("open: mailto:renal@guidance-portal.example", After(output, "link 13"));
            Assert.Contains("open: tel:01234567891", After(output, "link 14"));
        }

        [Fact]
        public void BookmarkToggleAndTheBookmarksList()
        {
            // Bookmarks Sepsis, finds it under menu item 4, then removes it again, so the shared
            // phone ends without the bookmark.
            var output = _phone.Run("link 9", "press ToolbarItemBookmark", "ok", "back", "menu", "tap 4", "tap 1", "press ToolbarItemBookmark", "ok");
            Assert.Contains("alert: Bookmarks - Bookmark has been added", output);
            // nth 1 is the ok after adding the bookmark; the last ok follows its deletion.
            Assert.Contains("toolbar: ToolbarItemBookmark [nav_bookmark_selected.png]", After(output, "ok", 1));
            Assert.Contains("== BookmarksPage \"Bookmarks\"\nlist:\n  1. Sepsis", output);
            Assert.Contains("early warning score", After(output, "tap 1"));
            Assert.Contains("alert: Bookmarks - Bookmark has been deleted", output);
            Assert.Contains("toolbar: ToolbarItemBookmark [nav_bookmark.png]", After(output, "ok"));
        }

        [Fact]
        public void NotesSaveEditEmailCancelAndDelete()
        {
            // Cancelling with unsaved edits and answering yes keeps the edit: the editor shows
            // "Check lactate twice" when the note is reopened from the Notes list.
            var output = _phone.Run("link 9", "press ToolbarItemNote", "type EditorNotes Check lactate", "press Save", "ok",
                "type EditorNotes Check lactate twice", "press ToolbarItemCancel", "yes", "back", "menu", "tap 5", "tap 1",
                "press ToolbarItemNote", "press Email", "press Delete", "yes");
            Assert.Contains("alert: Notes - Note has been saved", output);
            Assert.Contains("alert: Save Note - You have unsaved changes.", output);
            Assert.Contains("toolbar: ToolbarItemNote [nav_notes_selected.png]", After(output, "yes", 1));
            Assert.Contains("== NotesPage \"Notes\"\nlist:\n  1. Sepsis", output);
            Assert.Contains("editor EditorNotes: \"Check lactate twice\"", After(output, "press ToolbarItemNote"));
            // The subject names the guideline. The body holds a line about it, the note and the
            // guideline's link, separated by blank lines.
            Assert.Contains("email: Note for Guideline Sepsis\nSepsis in adults\n\nCheck lactate twice\n\nhttps://guidance-portal.example/api/guideline/app/3", output);
            Assert.Contains("alert: Delete Notes", output);
            Assert.Contains("toolbar: ToolbarItemNote [nav_notes.png]", After(output, "yes"));
        }

        [Fact]
        public void SearchMatchesNameOrContentOfVisibleGuidelines()
        {
            // entry1 is the search box; the mixed-case PENIcillin checks that case is ignored.
            var output = _phone.Run("link 2", "type entry1 PENIcillin", "type entry1 asthma", "tap 1");
            var penicillin = After(output, "type entry1 PENIcillin");
            Assert.Contains("1. Community Acquired Pneumonia", penicillin);
            Assert.DoesNotContain("Archived", penicillin);
            // Only the text up to the next command is searched, so any second result there fails
            // the test.
            Assert.DoesNotContain("2.", penicillin.Substring(0, penicillin.IndexOf("> type entry1 asthma")));
            Assert.Contains("1. Asthma", After(output, "type entry1 asthma"));
            Assert.Contains("Salbutamol", After(output, "tap 1"));
        }

        [Fact]
        public void NewsGroupsItemsAndAnItemPage()
        {
            var home = _phone.NewHome();
            // A fresh home folder, so the second run below starts from exactly what this run left
            // there.
            var output = StandIn.Run(_phone.Server.Url, home, "link 5", "tap 1", "tap 1", "link 1", "link 2");
            var groups = After(output, "link 5");
            Assert.Contains("1. Medicines Update", groups);
            Assert.Contains("2. Formulary Update", groups);
            Assert.DoesNotContain("Staff Bulletin", output);
            Assert.Contains("1. Insulin shortage | 20/11/2026 | [arrow_grey]\n  2. Valproate safety", output);
            Assert.Contains("open: https://guidance-portal.example/docs/insulin-switch", After(output, "link 1"));
            Assert.Contains("open: mailto:pharmacy@guidance-portal.example", After(output, "link 2"));
            // No server is started on this new URL, so the groups and items must come from what
            // the first run kept in the home folder.
            var cached = StandIn.Run(StandIn.FreeUrl(), home, "link 5", "tap 1");
            Assert.Contains("2. Formulary Update", After(cached, "link 5"));
            Assert.Contains("1. Insulin shortage", After(cached, "tap 1"));
        }

        [Fact]
        public void NotificationsNewestFirst()
        {
            var output = _phone.Run("menu", "tap 7");
            Assert.Contains("== NotificationsPage \"Notifcations\"", output);
            // The more recent Formulary change is listed before Welcome.
            Assert.Contains("1. Formulary change | Co-amoxiclav is now restricted. | Sent: 01/12/2026 14:30\n  2. Welcome", output);
        }

        [Fact]
        public void HtmlScreenInTheGenericTemplate()
        {
            var output = _phone.Run("menu", "tap 10", "link 1");
            Assert.Contains("== WebContentPage \"About the Handbook\"\nweb:\n  About the Handbook\n  Local prescribing guidance", output);
            Assert.Contains("open: https://guidance-portal.example/about", After(output, "link 1"));
        }

        [Fact]
        public void CreatinineClearance()
        {
            var output = _phone.Run("menu", "tap 8", "tap 1", "type InputAge 10", "type InputAge 60", "type InputWeight 80",
                "type InputHeight 180", "type InputCreatinine 90", "pick InputGender 0", "press Calculate", "yes");
            // An age of 10 is out of range, so the box shows its error and Calculate stays
            // disabled until the age is set to 60.
            var invalid = After(output, "type InputAge 10");
            Assert.Contains("box InputAge:  (error: Age must be between 16 and 110)", invalid);
            Assert.Contains("button: Calculate (disabled)", invalid);
            Assert.Contains("alert: Confirm Data", After(output, "press Calculate"));
            // The results match the first row of CalculatorRuleTests.WeightUsedAndClearance:
            // clearance 84, used weight 77, entered weight 80, ideal weight 75.
            Assert.Contains("label: Creatinine CL(ml/min)\nlabel: 84\nlabel: Weight for creatinine clearance (kg)\nlabel: 77\nlabel: Weight entered (kg)\nlabel: 80\nlabel: Ideal Body Weight (kg)\nlabel: 75", After(output, "yes"));
        }

        [Fact]
        public void GentamicinDose()
        {
            // No gender is picked, yet the expected figures match the female row for this patient
            // in CalculatorRuleTests.WeightUsedAndClearance.
            var output = _phone.Run("link 11", "type InputAge 85", "type InputWeight 50", "type InputHeight 160", "type InputCreatinine 150", "press Calculate", "yes");
            var results = After(output, "yes");
            Assert.Contains("== GentamicinCalculatorResultsPage", results);
            Assert.Contains("label: 240 mg", results);
            Assert.Contains("label: Single dose only - seek advice before a second dose", results);
            Assert.Contains("label: Ideal Body Weight (kg)\nlabel: 52.4\nlabel: Height (cm)\nlabel: 160\nlabel: Weight for creatinine clearance (kg)\nlabel: 50\nlabel: Creatinine CL(ml/min)\nlabel: 19", results);
        }

        [Fact]
        public void VancomycinIntermittentAndContinuous()
        {
            // After the first result, back returns to the filled input page, so only the infusion
            // type changes for the second calculation.
            var output = _phone.Run("link 12", "type InputAge 60", "type InputWeight 80", "type InputHeight 180", "type InputCreatinine 90",
                "pick InputGender 0", "press Calculate", "yes", "back", "pick InfusionType 1", "press Calculate", "yes");
            var intermittent = After(output, "yes", 1);
            // .* does not cross a line break, so each pattern fixes the order of the labels with
            // exactly one line between the expected values.
            Assert.Matches(@"label: 2000 mg\n.*\nlabel: Intermittent\n.*\nlabel: 12\n.*\nlabel: 1000\n.*\nlabel: 12\n.*\nlabel: 2\n", intermittent);
            Assert.Contains("label: 75\n", intermittent);
            Assert.Contains("label: 77\n", intermittent);
            Assert.Contains("label: 84\n", intermittent);
            Assert.Matches(@"label: 2000 mg\n.*\nlabel: Continuous\n.*\nlabel: 0\n.*\nlabel: 2000\n.*\nlabel: 24\n.*\nlabel: 24\n", After(output, "yes"));
        }

        [Fact]
        public void CalculatorTestsReportMismatchesAndCopy()
        {
            using var server = StandIn.Server();
            // One stored test's expected gentamicin dose becomes 440 mg, so that test must fail
            // while the rest pass.
            server.EditData("calculatortests.json", "\"DoseNote\": \"400 mg\"", "\"DoseNote\": \"440 mg\"");
            var output = StandIn.Run(server.Url, StandIn.NewFolder(), "type EntryUsername clinician", "type EntryPassword handbookcalctest",
                "press Sign In", "menu", "tap 2", "press Run Tests", "press Copy");
            Assert.Contains("2. [menu_home] | Calculator Tests", After(output, "menu"));
            var report = After(output, "press Run Tests");
            Assert.Contains("Male, 60 y, 180 cm, 80 kg, creatinine 90", report);
            // A mismatch line gives the field, the expected value and then the calculated one.
            Assert.Contains("DoseNote 440 mg 400 mg", report);
            Assert.Contains("1 of 2 Gentamicin tests passed.", report);
            Assert.Contains("3 of 3 Vancomycin tests passed.", report);
            // Copy puts the report on the clipboard as an HTML document.
            Assert.Contains("clipboard: <!DOCTYPE html>", After(output, "press Copy"));
        }

        [Fact]
        public void PdfLinkOpensTheFileFromTheDocumentsFolder()
        {
            var home = _phone.NewHome();
            // A 1234-byte file of zeros is enough, since the test checks only the name and the
            // size the viewer reports.
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            File.WriteAllBytes(Path.Combine(home, "Documents", "fluids.pdf"), new byte[1234]);
            var output = StandIn.Run(_phone.Server.Url, home, "link 1", "tap 2", "tap 2", "link 7");
            Assert.Contains("== PdfViewPage \"fluids.pdf\"", After(output, "link 7"));
            Assert.Contains("pdf: 1234 bytes", After(output, "link 7"));
        }

        [Fact]
        public void PushTokenIsRegisteredAndAChangedOneAnew()
        {
            // The token command hands the app a new push token; the footer and the server's log
            // must both show it.
            var output = _phone.Run("token 0123456789abcdef", "menu");
            Assert.Contains("footer: App Id: 0123456789", After(output, "menu"));
            // The server logs the package name from AppInfo and the full token.
            Assert.Contains("push registered: uk.co.renlarix.guidelines.mobile 0 0123456789abcdef", _phone.Server.Output);
        }

        [Fact]
        public void BackAtANonHomeRootReturnsHome()
        {
            // Search opened from the menu is a root screen: the first back returns home and the
            // second closes the app.
            var output = _phone.Run("menu", "tap 3", "back", "back");
            Assert.Contains("== HomePage", After(output, "back", 1));
            Assert.Contains("(app closed)", output);
        }
    }
}
