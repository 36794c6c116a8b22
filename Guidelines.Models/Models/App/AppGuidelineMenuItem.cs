/*
 * One contents-menu entry: the heading text and the script that scrolls to it.
 */
namespace Guidelines.Models.Models.App
{
    public class AppGuidelineMenuItem
    {
        public string Name { get; set; }
        public string NavigateJavascript { get; set; }
    }
}
