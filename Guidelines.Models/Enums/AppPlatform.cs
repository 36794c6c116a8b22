/*
 * Platforms a push registration can name; Android is the only one.
 */
namespace Guidelines.Models.Enums
{
    public enum AppPlatform
    {
        Android
    }
}
