// Stand-in for the Windows shell's icon extraction, which is not to be had here: it finds no icon,
// so Base64Icon stays null and is left out of the uploaded JSON.
namespace dcfHelper
{
    /// <summary>
    /// Icon of an executable as Base64 text.
    /// </summary>
    public static class AppIcon
    {
        public static string GetIcon(string filePath, object size)
        {
            return null;
        }
    }
}
