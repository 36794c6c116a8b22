/*
 * A guideline the user marked; an Id of zero makes saving insert a new row.
 */
using SQLite;

namespace Guidelines.Models.Models.App
{
    public class AppFavourite
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GuidelineId { get; set; }
        public string Name { get; set; }
    }
}
