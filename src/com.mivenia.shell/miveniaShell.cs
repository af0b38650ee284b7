/*
 * Small file-system helpers: a reparse-point test on a path, and a TagLib read of a video's
 * duration, width and height as invariant-culture strings.
 */
using System.Globalization;
using System.IO;

namespace com.mivenia.shell
{
    public static class miveniaShell
    {
        public static bool IsSymbolicLink(string path)
        {
            // File.GetAttributes throws for a path that does not exist, so this needs an existing
            // file or folder.
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        /// <summary>
        /// reads duration ("hh:mm:ss"), width and height of a video; throws for a file that TagLib can't read
        /// </summary>
        public static bool GetVideoAttributes(FileInfo file, out string duration, out string width, out string height)
        {
            using (var video = TagLib.File.Create(file.FullName))
            {
                var properties = video.Properties;
                // A 3-second clip becomes "00:00:03"; the escaped colons are kept as literal
                // characters in the custom TimeSpan format.
                duration = properties.Duration.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
                width = properties.VideoWidth.ToString(CultureInfo.InvariantCulture);
                height = properties.VideoHeight.ToString(CultureInfo.InvariantCulture);
                return true;
            }
        }
    }
}
