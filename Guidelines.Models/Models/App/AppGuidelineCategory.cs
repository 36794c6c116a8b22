/*
 * A guideline category row, which guidelines reference through AppCategoryId.
 */
using SQLite;

namespace Guidelines.Models.Models.App
{
    public class AppGuidelineCategory
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
    }
}
