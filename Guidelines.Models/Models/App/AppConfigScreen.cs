/*
 * One screen from the config JSON: a name, a type, and HTML or text content.
 */
namespace Guidelines.Models.Models.App
{
    public class AppConfigScreen
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string HTMLContent { get; set; }
        public string TextContent { get; set; }
    }
}
