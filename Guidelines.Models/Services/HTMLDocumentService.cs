/*
 * Rewrites a guideline's HTML so that every h1–h6 heading carries an id, and stores a JSON
 * contents menu of those headings in MenuItemsJson. The regex replacement visits headings in
 * document order, so the menu follows the page, and generated ids are numbered by position.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Guidelines.Models.Models.App;
using Newtonsoft.Json;

namespace Guidelines.Models.Services
{
    public static class HTMLDocumentService
    {
        /// <summary>
        /// Captures the level, the attributes and the inner HTML; the backreference makes the
        /// closing tag match the level, and the lazy match with Singleline lets a heading span
        /// lines.
        /// </summary>
        private static readonly Regex _heading = new Regex(@"<h([1-6])([^>]*)>(.*?)</h\1>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex _id = new Regex(@"\sid\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
        private static readonly Regex _tag = new Regex("<[^>]*>");

        /// <summary>
        /// Gives each heading of the guideline's content an id, and writes the contents menu: one
        /// item per heading, whose script scrolls the page to it.
        /// </summary>
        public static void PrepareGuidelineHtml(AppGuideline guideline)
        {
            var menuItems = new List<AppGuidelineMenuItem>();

            guideline.Content = _heading.Replace(guideline.Content ?? string.Empty, match =>
            {
                var attributes = match.Groups[2].Value;
                var idMatch = _id.Match(attributes);
                // The number counts all earlier headings, so a third heading without an id becomes
                // section-3 even if the first two kept ids of their own.
                var id = idMatch.Success ? idMatch.Groups[1].Value : $"section-{menuItems.Count + 1}";
                if (!idMatch.Success)
                    attributes = $" id=\"{id}\"{attributes}";

                menuItems.Add(new AppGuidelineMenuItem
                {
                    Name = WebUtility.HtmlDecode(_tag.Replace(match.Groups[3].Value, string.Empty)).Trim(),
                    NavigateJavascript = $"document.getElementById(\"{id}\").scrollIntoView();"
                });

                return $"<h{match.Groups[1].Value}{attributes}>{match.Groups[3].Value}</h{match.Groups[1].Value}>";
            });

            guideline.MenuItemsJson = JsonConvert.SerializeObject(menuItems);
        }
    }
}
