using SQLite;

namespace Guidelines.Models.Models.App
{
    public class AppGuideline
    {
        [PrimaryKey]
        public int Id { get; set; }
        [Indexed]
        public string DjangoId { get; set; }
        public int AppCategoryId { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public int Order { get; set; }
        public bool Visible { get; set; }
        public string Reference { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// The contents menu written by HTMLDocumentService; null for a guideline built on the
        /// device.
        /// </summary>
        public string MenuItemsJson { get; set; }
    }
}
