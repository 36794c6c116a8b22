using SQLite;

namespace Guidelines.Models.Models.App
{
    /// <summary>
    /// The stored row of the app's configuration: its plain fields and the whole config as JSON.
    /// </summary>
    public class AppConfigDto
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string AppConfigJson { get; set; }
        public string AppUsername { get; set; }
        public string AppPassword { get; set; }
        public string AppThemeColour { get; set; }
        public string BaseNewsApiUrl { get; set; }
        public string BasePublicUrl { get; set; }
        public int LastUpdatedId { get; set; }
        public bool ShowHighlightBox { get; set; }
        public string HighlightTitle { get; set; }
        public string HighlightContent { get; set; }
        public string HighlightLink { get; set; }
    }
}
