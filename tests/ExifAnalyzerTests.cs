/*
 * Checks ExifAnalyzer against the photo and clip in the test data. The tests cover tag lookup by
 * name and section, the files it skips, the quick size-and-duration analysis and its fallback, GPS
 * conversion, character sets, time shifting and file type names. Several settings are static and
 * outlive one analyzer, so each test starts from the values set in the constructor. Tests that
 * change the thread culture restore it in finally.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace com.mivenia.metadata.tests
{
    public class ExifAnalyzerTests
    {
        public ExifAnalyzerTests()
        {
            // xUnit builds a new instance for each test, so this resets the static switches that
            // other tests, such as the unreadable video one, change.
            ExifAnalyzer.SimpleAnalysis = false;
            ExifAnalyzer.SimpleVideoAnalysis = true;
            ExifAnalyzer.ResetSetCharacterSet();
        }

        [Fact]
        public void ReadsTheTagsOfAFile()
        {
            var analyzer = new ExifAnalyzer(TestFiles.Photo);

            Assert.Equal("2020:05:17 14:30:00", analyzer.DateTimeOriginal);
            Assert.Equal("2020:05:18 09:15:00", analyzer.CreateDate);
            Assert.Equal("jpeg", analyzer.GetTagByNameIgnoreCase("filetype").ToLower());
            // Section names match without regard to case, and a tag absent from the named section
            // gives an empty string.
            Assert.Equal("32", analyzer.GetTagByNameAndSectionIgnoreCase("imagewidth", "file"));
            Assert.Equal(string.Empty, analyzer.GetTagByNameAndSectionIgnoreCase("ImageWidth", "Composite"));
            Assert.True(analyzer.HasFileData && analyzer.HasExifData && analyzer.HasCompositeData);
            Assert.False(analyzer.HasXmpData || analyzer.HasMakerNotesData);
            Assert.All(analyzer.ExifData, tag => Assert.Equal("EXIF", tag.Group));
            Assert.Contains(analyzer.GpsData, tag => tag.Name == "GPSLatitudeRef" && tag.Value == "North");
        }

        [Fact]
        public void GivesNoTagsForMissingHiddenOrUnknownFiles()
        {
            using (var files = new TestFiles())
            {
                // A missing path, a name starting with a dot and an unknown extension each yield
                // no tags, without throwing.
                Assert.Empty(new ExifAnalyzer(Path.Combine(files.Folder, "missing.jpg")));
                Assert.Empty(new ExifAnalyzer(files.Copy(TestFiles.Photo, ".hidden.jpg")));
                Assert.Empty(new ExifAnalyzer(files.Copy(TestFiles.Photo, "photo.txt")));
            }
        }

        [Fact]
        public void SimpleAnalysisReadsSizeAndDuration()
        {
            var image = new ExifAnalyzer(TestFiles.Photo, true);
            // The quick analysis reports only the size for images, two tags, and adds Duration for
            // videos, three tags, all under the Exif section.
            Assert.Equal(2, image.Count);
            Assert.Equal("32", image.GetTagByNameAndSectionIgnoreCase("ImageWidth", "Exif"));
            Assert.Equal("24", image.GetTagByNameAndSectionIgnoreCase("ImageHeight", "Exif"));

            var video = new ExifAnalyzer(TestFiles.Clip, true);
            Assert.Equal(3, video.Count);
            Assert.Equal("00:00:03", video.GetTagByNameAndSectionIgnoreCase("Duration", "Exif"));
            Assert.Equal("32", video.GetTagByNameAndSectionIgnoreCase("ImageWidth", "Exif"));
            Assert.Equal("24", video.GetTagByNameAndSectionIgnoreCase("ImageHeight", "Exif"));
        }

        [Fact]
        public void SimpleAnalysisOfAnUnreadableVideoGoesToTheExifTool()
        {
            using (var files = new TestFiles())
            {
                var path = Path.Combine(files.Folder, "broken.mp4");
                File.WriteAllText(path, "no video");

                var analyzer = new ExifAnalyzer(path, true);

                // When TagLib can't read the video, the static switch is expected to be off for
                // later analyses, and the full ExifTool read supplies the File section.
                Assert.False(ExifAnalyzer.SimpleVideoAnalysis);
                Assert.Equal("broken.mp4", analyzer.GetTagByNameAndSectionIgnoreCase("FileName", "File"));
            }
        }

        [Fact]
        public void ReadsGpsData()
        {
            var analyzer = new ExifAnalyzer(TestFiles.Photo);

            Assert.True(analyzer.HasGpsData);
            Assert.Equal(new[] { 48, 8, 13.92 }, (double[])analyzer.GPSLatitude);
            Assert.Equal(new[] { 11, 34, 32.16 }, (double[])analyzer.GPSLongitude);
            Assert.Equal("East", analyzer.GPSLongitudeRef);
            Assert.True(analyzer.GetGPSData());
            // Degrees, minutes and seconds become decimal degrees with four places: 48 + 8/60 +
            // 13.92/3600 = 48.1372 and 11 + 34/60 + 32.16/3600 = 11.5756.
            Assert.Equal("48.1372", analyzer.GPSLatitudeAsString);
            Assert.Equal("11.5756", analyzer.GPSLongitudeAsString);
            Assert.Equal("519", analyzer.GPSAltitudeAsString);

            var video = new ExifAnalyzer(TestFiles.Clip);
            Assert.False(video.HasGpsData);
            Assert.False(video.GetGPSData());
        }

        [Fact]
        public void GpsSecondsAreReadTheSameInEveryCulture()
        {
            var analyzer = new ExifAnalyzer(TestFiles.Photo);
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma, yet the seconds are expected to stay 13.92
                // and 32.16.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(13.92, ((double[])analyzer.GPSLatitude)[2]);
                Assert.Equal(32.16, ((double[])analyzer.GPSLongitude)[2]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReadsATagInAllCharacterSets()
        {
            var latin = Array.IndexOf(ExifAnalyzer.CharacterSets, "Latin");
            // An unknown character set name falls back to index 0.
            ExifAnalyzer.SetCharacterSet("Klingon");
            Assert.Equal(0, ExifAnalyzer.CurrentCharacterSetIndex);
            ExifAnalyzer.SetCharacterSet("Latin");
            Assert.Equal(latin, ExifAnalyzer.CurrentCharacterSetIndex);

            // Each result reads charset#tag#value, one for each entry of CharacterSets in order,
            // and the selected set is back at Latin afterwards.
            var values = new ExifAnalyzer(TestFiles.Photo).GetTagInAllFonts("DateTimeOriginal").ToList();

            Assert.Equal(ExifAnalyzer.CharacterSets.Select(charset => charset + "#DateTimeOriginal#2020:05:17 14:30:00"), values);
            Assert.Equal(latin, ExifAnalyzer.CurrentCharacterSetIndex);
            ExifAnalyzer.ResetSetCharacterSet();
            Assert.Equal(0, ExifAnalyzer.CurrentCharacterSetIndex);
        }

        [Fact]
        public void TimeShiftMovesDateTimeOriginal()
        {
            using (var files = new TestFiles())
            {
                var path = files.Copy(TestFiles.Photo, "photo.jpg");

                // Arguments run years, months, days, hours, minutes, seconds: one year and two
                // hours move 2020:05:17 14:30:00 to 2021:05:17 16:30:00.
                new ExifAnalyzer(path).TimeShift(1, 0, 0, 2, 0, 0);
                Assert.Equal("2021:05:17 16:30:00", new ExifAnalyzer(path).DateTimeOriginal);

                new ExifAnalyzer(path).TimeShift(0, 0, -1, 0, -30, 0);
                Assert.Equal("2021:05:16 16:00:00", new ExifAnalyzer(path).DateTimeOriginal);

                new ExifAnalyzer(path).TimeShift(0, 0, 1, -2, 0, 0);
                Assert.Equal("2021:05:17 14:00:00", new ExifAnalyzer(path).DateTimeOriginal);

                // A shift of all zeros is expected to set DateTimeOriginal to the photo's
                // CreateDate, 2020:05:18 09:15:00.
                new ExifAnalyzer(path).TimeShift(0, 0, 0, 0, 0, 0);
                Assert.Equal("2020:05:18 09:15:00", new ExifAnalyzer(path).DateTimeOriginal);
            }
        }

        [Fact]
        public void NamesTheFileType()
        {
            // Extensions match regardless of case; a name starting with a dot gives "???" and an
            // unlisted extension gives itself without the dot.
            Assert.Equal("Bild", ExifAnalyzer.GetFileTypeName("a.JPG"));
            Assert.Equal("Raw", ExifAnalyzer.GetFileTypeName("a.nef"));
            Assert.Equal("Video", ExifAnalyzer.GetFileTypeName("a.mp4"));
            Assert.Equal("???", ExifAnalyzer.GetFileTypeName(".hidden.jpg"));
            Assert.Equal("txt", ExifAnalyzer.GetFileTypeName("a.txt"));
        }
    }
}
