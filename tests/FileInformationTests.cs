/*
 * Checks FileInformation's folder filtering and the key it builds from a file's type, size and
 * duration. RootPath and the folder lists are static, so each test sets RootPath before building
 * objects, and the filtering test calls ClearFolders at its end.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace com.mivenia.metadata.tests
{
    public class FileInformationTests
    {
        [Fact]
        public void FiltersExcludedFoldersAndSymbolicLinks()
        {
            using (var files = new TestFiles())
            {
                var kept = files.Copy(TestFiles.Photo, Path.Combine("keep", "a.jpg"));
                var skipped = files.Copy(TestFiles.Photo, Path.Combine("skip", "b.jpg"));
                var link = Path.Combine(files.Folder, "keep", "link.jpg");
                // The symbolic link is made with the ln command, so this test needs ln to be
                // available; WaitForExit holds the test until the link exists.
                Process.Start("ln", "-s \"" + kept + "\" \"" + link + "\"").WaitForExit();
                FileInformation.RootPath = files.Folder;
                FileInformation.Exclude("skip");

                Assert.True(new FileInformation(kept).IsNeeded);
                Assert.False(new FileInformation(skipped).IsNeeded);
                // A symbolic link is not needed even though it lies in an included folder and
                // points to a kept file.
                Assert.False(new FileInformation(link).IsNeeded);
                Assert.False(FileInformation.IsNeededPath(Path.Combine(files.Folder, "skip")));
                Assert.Contains("keep", FileInformation.IncludedFolders);
                Assert.DoesNotContain("skip", FileInformation.IncludedFolders);
                Assert.Contains("skip", FileInformation.ExcludedFolders);
                // Assert.Throws matches the exact type, so a missing file is expected to raise a
                // plain Exception, not a subclass.
                Assert.Throws<Exception>(() => new FileInformation(Path.Combine(files.Folder, "missing.jpg")));

                FileInformation.Include("skip");
                // Include lifts the exclusion, and the same path becomes needed again.
                Assert.True(new FileInformation(skipped).IsNeeded);
                FileInformation.ClearFolders();
                Assert.Empty(FileInformation.IncludedFolders);
            }
        }

        [Fact]
        public void KeysAnImageByTheSizeThatTheAnalyzerReads()
        {
            using (var files = new TestFiles())
            {
                var path = files.Copy(TestFiles.Photo, "photo.jpg");
                FileInformation.RootPath = files.Folder;
                var analyzer = new ExifAnalyzer(path, true);
                var information = new FileInformation(path)
                {
                    FileType = ExifAnalyzer.GetFileTypeName(path),
                    WidthAsString = analyzer.GetTagByNameIgnoreCase("ImageWidth"),
                    HeightAsString = analyzer.GetTagByNameIgnoreCase("ImageHeight")
                };
                Assert.Equal("jpg", new FileInformation(path).FileExtension);

                var key = Assert.IsType<FileInformation.ImageKey>(information.Key);
                Assert.Equal(32, key.Width);
                Assert.Equal(24, key.Height);
                // Width and height are parsed from the analyzer's strings into 32 and 24, and they
                // end the key together with the file's length in bytes.
                Assert.EndsWith("-32-24-" + new FileInfo(path).Length, key.Key());

                // Key follows FileType on each read: Raw gives a RawKey, and a type that matches
                // none of the known names gives an OtherKey starting with a dot and the extension.
                information.FileType = FileInformation.FileTypeRaw;
                Assert.IsType<FileInformation.RawKey>(information.Key);
                information.FileType = "jpg";
                Assert.StartsWith(".jpg-", Assert.IsType<FileInformation.OtherKey>(information.Key).Key());
            }
        }

        [Fact]
        public void KeysAVideoByItsDurationInWholeSeconds()
        {
            using (var files = new TestFiles())
            {
                FileInformation.RootPath = files.Folder;
                var source = new FileInformation(files.Copy(TestFiles.Clip, "clip.mp4"))
                {
                    FileType = FileInformation.FileTypeVideo,
                    DurationAsString = "1:02:03",
                    WidthAsString = "32"
                };
                // "1:02:03" reads as hours, minutes and seconds: 3600 + 120 + 3 = 3723.
                Assert.Equal(3723, Assert.IsType<FileInformation.VideoKey>(source.Key).Duration);

                // The clone carries the type, the size strings and the duration over to the new
                // path.
                var clone = FileInformation.Clone(source, files.Copy(TestFiles.Clip, "copy.mp4"));
                Assert.Equal(FileInformation.FileTypeVideo, clone.FileType);
                Assert.Equal("32", clone.WidthAsString);
                Assert.Equal(3723, clone.Duration);

                // Two parts read as minutes and seconds: 2 * 60 + 3 = 123.
                clone.DurationAsString = "2:03";
                Assert.Equal(123, clone.Duration);
            }
        }

        [Fact]
        public void ReadsSecondsOfTheExifToolTheSameInEveryCulture()
        {
            FileInformation.RootPath = Path.GetDirectoryName(TestFiles.Photo);
            var information = new FileInformation(TestFiles.Photo) { DurationAsString = "12.5 s" };
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                foreach (var name in new[] { "", "en-US", "de-DE" })
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
                    // The invariant culture, en-US and de-DE all give 13 for "12.5 s", so the
                    // point is read as a decimal point and the half second lifts the result to 13.
                    Assert.Equal(13, information.Duration);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
