/*
 * A news item row; AppNewsGroupId is indexed, and on save it is overwritten with the group the
 * items were stored for.
 */
using System;
using SQLite;

namespace Guidelines.Models.Models.App
{
    public class AppNewsItem
    {
        [PrimaryKey]
        public int Id { get; set; }
        [Indexed]
        public int AppNewsGroupId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public DateTime DateTimePublished { get; set; }
    }
}
