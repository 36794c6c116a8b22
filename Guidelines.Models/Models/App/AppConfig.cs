using System.Collections.Generic;
using SQLite;

namespace Guidelines.Models.Models.App
{
    /// <summary>
    /// The configuration with its screen lists, which are kept only in AppConfigJson.
    /// </summary>
    public class AppConfig : AppConfigDto
    {
        [Ignore]
        public List<AppConfigScreen> AppConfigHomeScreens { get; set; } = new List<AppConfigScreen>();
        [Ignore]
        public List<AppConfigScreen> AppConfigMoreScreens { get; set; } = new List<AppConfigScreen>();
        [Ignore]
        public List<AppConfigScreen> AppScreenTemplates { get; set; } = new List<AppConfigScreen>();
    }
}
