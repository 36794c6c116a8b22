using System.Collections.Generic;

namespace Guidelines.Models.Models.App
{
    /// <summary>
    /// The server's answer to a config download.
    /// </summary>
    public class AppUpdate
    {
        public AppConfig AppConfig { get; set; }
        public List<AppGuideline> AppGuidelines { get; set; }
        public List<AppGuidelineCategory> AppGuidelineCategories { get; set; }
    }

    /// <summary>
    /// The server's answer to an update check.
    /// </summary>
    public class AppUpdateCheck
    {
        public int CurrentUpdateId { get; set; }
        public int CurrentNotificationId { get; set; }
    }
}
