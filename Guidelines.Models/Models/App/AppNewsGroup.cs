/*
 * A news group row; its Id also forms the news server's items URL.
 */
using SQLite;

namespace Guidelines.Models.Models.App
{
    public class AppNewsGroup
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
