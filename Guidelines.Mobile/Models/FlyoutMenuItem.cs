/*
 * Holds one flyout menu entry: its title, its icon source and the screen configuration attached to
 * it.
 */
using Guidelines.Models.Models.App;

namespace Guidelines.Mobile.Models
{
    public class FlyoutMenuItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public AppConfigScreen AppConfigScreen { get; set; }
    }
}
