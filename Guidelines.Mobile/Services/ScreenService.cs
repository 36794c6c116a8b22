/*
 * Builds the page for a configured screen by matching its Type string to a page class. Guidelines
 * screens also receive the screen's Name, and HTML screens receive both its HTMLContent and Name.
 */
using Guidelines.Mobile.Views;
using Guidelines.Models.Models.App;
using System;
using Xamarin.Forms;

namespace Guidelines.Mobile.Services
{
    public class ScreenService
    {
        public static ContentPage GetScreenFromType(AppConfigScreen screen)
        {
            // Matching is exact and case-sensitive, so any unrecognised type, such as "home" in
            // lower case or a null Type, falls back to HomePage.
            switch (screen.Type)
            {
                case "Guidelines":
                    return new GuidelineCategoryPage(screen.Name);
                case "Search":
                    return new SearchPage();
                case "Bookmarks":
                    return new BookmarksPage();
                case "Notes":
                    return new NotesPage();
                case "News Feed":
                    return new NewsGroupListPage();
                case "Notifications":
                    return new NotificationsPage();
                case "HTML Screen":
                    return new WebContentPage(screen.HTMLContent, screen.Name);
                case "Calculators":
                    return new CalculatorsPage();
                case "CalculatorTests":
                    return new CalculatorValidation();
                case "Home":
                default:
                    return new HomePage();
            }
        }
    }
}
