/*
 * Prints, for each path on the command line, the full path and file type name, every tag the
 * ExifAnalyzer reads as group, name and value, and the GPS position when there is one. It then
 * prints the item type and key that FileInformation builds from the analyzer's width, height and
 * duration tags. Paths that are not existing files are reported and skipped.
 */
using System;
using System.IO;

namespace com.mivenia.metadata.example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (var path in args)
            {
                if (!File.Exists(path))
                {
                    Console.WriteLine("Keine Datei: " + path);
                    continue;
                }
                var fullPath = Path.GetFullPath(path);
                var fileType = ExifAnalyzer.GetFileTypeName(fullPath);
                Console.WriteLine(fullPath + " (" + fileType + ")");

                var analyzer = new ExifAnalyzer(fullPath);
                foreach (var tag in analyzer)
                {
                    Console.WriteLine("  " + tag.Group + " | " + tag.Name + " | " + tag.Value);
                }
                // The AsString properties are printed only after GetGPSData returned true, which
                // the tests expect for the photo with GPS tags and not for the clip.
                if (analyzer.GetGPSData())
                {
                    Console.WriteLine("  GPS: " + analyzer.GPSLatitudeAsString + ", " + analyzer.GPSLongitudeAsString + ", " + analyzer.GPSAltitudeAsString);
                }

                // RootPath is static, so it is set anew for each file before that file's
                // FileInformation is built.
                FileInformation.RootPath = Path.GetDirectoryName(fullPath);
                var information = new FileInformation(fullPath)
                {
                    FileType = fileType,
                    WidthAsString = analyzer.GetTagByNameIgnoreCase("ImageWidth"),
                    HeightAsString = analyzer.GetTagByNameIgnoreCase("ImageHeight"),
                    DurationAsString = analyzer.GetTagByNameIgnoreCase("Duration")
                };
                Console.WriteLine("  Key: " + information.Key.ItemType() + " " + information.Key.Key());
            }
        }
    }
}
