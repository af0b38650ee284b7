/*
 * Collects metadata for a single file and turns it into a comparison key. The constructor checks
 * that the file exists, then runs it through a folder filter held in static state. RootPath must
 * be assigned first, because IsNeededPath cuts that many characters off each path. Include,
 * Exclude and ClearFolders edit a shared map from folder-segment names to an include flag. Width,
 * height, duration and type arrive later as strings through the setters. The Key property turns
 * them into an ImageKey, RawKey, VideoKey or OtherKey, whose Key() text matches for files with
 * equal change time, size and type-specific values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.mivenia.shell;
using System.Globalization;

namespace com.mivenia.metadata
{
    public class FileInformation
    {
        #region itemKeys
        /// <summary>
        /// Base for the comparison keys: Bytes and Changed are shared by every kind, and each
        /// subclass decides which further values go into its Key() text.
        /// </summary>
        public abstract class ItemKey
        {
            public abstract string ItemType();
            public abstract string Key();
            public Int64 Bytes { get; private set; }
            public DateTime Changed { get; private set; }
            protected ItemKey(Int64 bytes, DateTime changed)
            {
                Bytes = bytes;
                Changed = changed;
            }
        }

        public class VideoKey : ItemKey
        {
            public Int64 Duration { get; private set; }
            public VideoKey(Int64 bytes, DateTime changed, Int64 duration) : base(bytes, changed)
            {
                Duration = duration;
            }

            public override string Key()
            {
                return this.ToString();
            }

            public override string ItemType()
            {
                return FileTypeVideo;
            }

            public override string ToString()
            {
                // Changed is written in the invariant culture's general format, which keeps whole
                // seconds only, so writes within the same second give the same text; the order is
                // time-duration-bytes, e.g. a 5-second, 1000-byte video ends in "-5-1000".
                return Changed.ToString(CultureInfo.InvariantCulture) + "-" + Duration.ToString(CultureInfo.InvariantCulture) + "-" + Bytes.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// ImageKey and RawKey differ only in ItemType, so an image and a raw file with equal time,
        /// size and dimensions give identical Key() text; only ItemType() tells them apart.
        /// </summary>
        public abstract class ImageKeyBase : ItemKey
        {
            public int Width { get; private set; }
            public int Height { get; private set; }
            protected ImageKeyBase(Int64 bytes, DateTime changed, int width, int height)
                : base(bytes, changed)
            {
                Width = width;
                Height = height;
            }
            public override string Key()
            {
                return this.ToString();
            }
            public override string ToString()
            {
                // The order is time, width, height, bytes; dimensions missing on the
                // FileInformation arrive here as 0, giving e.g. "-0-0-2048".
                return Changed.ToString(CultureInfo.InvariantCulture) + "-" + Width.ToString(CultureInfo.InvariantCulture) + "-" + Height.ToString(CultureInfo.InvariantCulture) + "-" + Bytes.ToString(CultureInfo.InvariantCulture);
            }
        }
    
        public class ImageKey : ImageKeyBase
        {
            public ImageKey(Int64 bytes, DateTime changed, int width, int height)
                : base(bytes, changed, width, height)
            {
              
            }

            public override string ItemType()
            {
                return FileTypeImage;
            }
        }

        public class RawKey : ImageKeyBase
        {
            public RawKey(Int64 bytes, DateTime changed, int width, int height)
                : base(bytes, changed, width, height)
            {

            }

            public override string ItemType()
            {
                return FileTypeRaw;
            }
        }

        public class OtherKey : ItemKey
        {
            /// <summary>
            /// The Name setter keeps this in step with the name, so Key() does not recompute it.
            /// </summary>
            private string _fileName;
            private string _fileNameExtension;

            public string Name
            {
                private set
                {
                    _fileName = value;
                    _fileNameExtension = System.IO.Path.GetExtension(_fileName);
                }
                get { return _fileName; }
            }

            public OtherKey(Int64 bytes, DateTime changed, string name)
                : base(bytes, changed)
            {
                Name = name;
            }
            public override string ItemType()
            {
                return FileTypeOther;
            }
            public override string Key()
            {
                // The file name itself is left out; only the extension (with its dot and original
                // case, empty when there is none), time and size count, so "a.txt" and "b.txt"
                // with equal size and second match, while "a.TXT" does not.
                return _fileNameExtension + "-" + Changed.ToString(CultureInfo.InvariantCulture) + "-" + Bytes.ToString(CultureInfo.InvariantCulture);
            }
        }

    #endregion


        public const string FileTypeImage = "Bild";
        public const string FileTypeVideo = "Video";
        public const string FileTypeRaw = "Raw";
        public const string FileTypeOther = "???";
        /// <summary>
        /// Keys are single folder-name segments, not full paths, so excluding "Temp" hides every
        /// folder named Temp at any depth below the root; true means included, and the map is
        /// shared by all instances.
        /// </summary>
        private static readonly Dictionary<string, bool> _allFolders = new Dictionary<string, bool>();

        public ItemKey Key
        {
            get
            {
                // Switches on the normalized FileType, so anything not exactly one of the three
                // constants, including the raw extension stored by the constructor, yields an
                // OtherKey; missing width, height or duration become 0 rather than null.
                switch (FileType)
                {
                    case FileTypeImage:
                        return new ImageKey(SizeBytes, LastChanged, Width.HasValue ? Width.Value : 0, Height.HasValue ? Height.Value : 0);
                    case FileTypeRaw:
                        return new RawKey(SizeBytes, LastChanged, Width.HasValue ? Width.Value : 0, Height.HasValue ? Height.Value : 0);
                    case FileTypeVideo:
                        return new VideoKey(SizeBytes, LastChanged, Duration.HasValue ? Duration.Value : 0);
                    default:
                        return new OtherKey(SizeBytes, LastChanged, FileName);
                }
            }
        }

        private static String _rootPath;
        /// <summary>
        /// Write-only; only the length is kept, and IsNeededPath uses it to strip the root plus one
        /// separator from each path, so it must be set before any instance is built.
        /// </summary>
        public static String RootPath
        {
            set
            {
                _rootPath = value;
                _rootPathLen = _rootPath.Length;
            }
        }

        private static int _rootPathLen;

		
        /// <summary>
        /// Lazily enumerates the shared map; changing it through Include, Exclude or IsNeededPath
        /// while this is being iterated throws InvalidOperationException.
        /// </summary>
        public static IEnumerable<string> IncludedFolders
        {
            get 
            {
                foreach (string key in _allFolders.Keys)
                {
                    if (_allFolders[key])
                        yield return key;
                }
            }
        }

        public static IEnumerable<string> ExcludedFolders
        {
            get
            {
                foreach (string key in _allFolders.Keys)
                {
                    if (!_allFolders[key])
                        yield return key;
                }
            }
        }
		
        /// <summary>
        /// False for a symbolic link or a path under an excluded folder; the constructor then stops
        /// early, leaving name, type, size and time at their defaults.
        /// </summary>
        public bool IsNeeded { get; private set; }

        public string CompletePath { get; private set; }
		
        public string FileName { get; set; }
        public string FileNameWithoutExtension { get; set; }
		

        private string _width;
        /// <summary>
        /// Empty string is returned in place of null; Width parses the same field.
        /// </summary>
        public string WidthAsString
        {
            get
            {
                if (!String.IsNullOrEmpty(_width))
                    return _width;
                else
                    return String.Empty;
            }
            set
            {
                _width = value;
            }
        }
        /// <summary>
        /// Null when the text is missing or not a whole number, e.g. "640px" gives null.
        /// </summary>
        public int? Width
        {
            get
            {
                int value;
                if (!int.TryParse(_width, out value))
                    return null;
                else
                    return value;
            }
        }

        /// <summary>
        /// True for any non-empty text; the content is not parsed or checked.
        /// </summary>
        public bool HasDateTimeOriginal
        {
            get
            {
                return !String.IsNullOrEmpty(DateTimeOriginal);
            }
        }

        public string DateTimeOriginal { get; set; }
			

        private string _height;
        public string HeightAsString
        {
            get
            {
                if (!String.IsNullOrEmpty(_height))
                    return _height;
                else
                    return String.Empty;
            }
            set
            {
                _height = value;
            }
        }
        public int? Height
        {
            get
            {
                int value;
                if (!int.TryParse(_height, out value))
                    return null;
                else
                    return value;
            }
        }

        private string _duration;
        public string DurationAsString
        {
            get
            {
                if (!String.IsNullOrEmpty(_duration))
                    return _duration;
                else
                    return String.Empty;
            }
            set
            {
                _duration = value;
            }
        }
        /// <summary>
        /// Accepts "h:m:s", "m:s", or plain seconds with an optional "s"; returns null only for
        /// empty text, while unparsable text yields 0.
        /// </summary>
        public int? Duration
        {
            get
            {
                if(String.IsNullOrEmpty(_duration))
                    return null;
                Int64 result = 0;

                if(_duration.Contains(":"))
                {
                    
                    // "1:02:03" gives 3600+120+3 = 3723; "2:03" is padded to {"0","2","03"} and
                    // gives 123; a part that fails to parse adds nothing and parts after the third
                    // are ignored.
                    var parts = _duration.Split(':');
                    if(parts.Length == 2)
                        parts = new[] { "0", parts[0], parts[1] };
                    Int64 part;
                    if(Int64.TryParse(parts[0], out part))
                    {
                        result += part * 60 * 60;
                    }
                    if(Int64.TryParse(parts[1], out part))
                    {
                        result += part * 60;
                    }
                    if(Int64.TryParse(parts[2], out part))
                    {
                        result += part;
                    }

                }
                else
                {
                    string secondsText = _duration;
                    // "12.4 s" becomes "12.4", and Math.Ceiling turns it into 13, so fractions
                    // round up; the invariant culture makes the dot the decimal separator on any
                    // locale.
                    if(_duration.Contains("s"))
                    {
                        secondsText = secondsText.Replace('s',' ');
                        secondsText = secondsText.Trim();
                    }
                    double val;
                    if(double.TryParse(secondsText, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                    {
                        result = (Int64)Math.Ceiling(val);
                    }
                }
                // The Int64 total is narrowed to int here.
                return (int) result;
            }
        }


        private string _fileType;
        /// <summary>
        /// Reports "???" unless the stored text exactly equals one of the three constants
        /// (case-sensitive); the constructor stores an extension such as ".jpg", so a file reads as
        /// other until its type is assigned.
        /// </summary>
        public string FileType
        {
            get
            {
                if (_fileType != FileTypeImage && _fileType != FileTypeRaw && _fileType != FileTypeVideo)
                    return FileTypeOther;
                else
                    return _fileType;
            }
            set
            {
                _fileType = value;
            }
        }
        public string FileExtension
        {
            get
            {
                // A value starting with a dot is treated as an extension: ".JPG" gives "jpg"; any
                // other text, such as "Bild" after the type was assigned, is returned unchanged.
                if(!String.IsNullOrEmpty(_fileType))
                {
                    if (_fileType[0] != '.')
                        return _fileType;
                    else
                        return _fileType.Substring(1).ToLower();
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string FolderName { get; set; }
		
		
        public Int64 SizeBytes { get; set; }
        public DateTime LastChanged { get; private set; }

        /// <summary>
        /// Throws a plain Exception when no file exists at the path; CompletePath is set before
        /// filtering so skipped files still record it, and the filter also registers the path's
        /// folder segments in the shared map.
        /// </summary>
        public FileInformation(string path)
        {
            if (!File.Exists(path))
                throw new Exception("path not exists: " + path);

            CompletePath = path;

            if(miveniaShell.IsSymbolicLink(path) || !IsNeededPath(path))
            {
                IsNeeded = false;
                return;
            }
            IsNeeded = true;
           
            var fileInfo = new FileInfo(path);
            FileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(path);
            FileName = fileInfo.Name;
            FileType = fileInfo.Extension;
            FolderName = fileInfo.DirectoryName;
            SizeBytes = fileInfo.Length;
            // LastWriteTime is local time and becomes Changed in every key built from this
            // instance.
            LastChanged = fileInfo.LastWriteTime;		
        }


        public static void Exclude(string folder)
        {
            // Overwrites any earlier flag for the segment, including the default true that
            // IsNeededPath registers.
            _allFolders[folder] = false;
        }
        public static void Include(string folder)
        {
            _allFolders[folder] = true;
        }
        public static void ClearFolders()
        {
            // Keys are copied first because removing from a Dictionary while enumerating it
            // throws; only included entries go, so exclusions survive a clear.
            List<String> forRemove = new List<string>();
            foreach (string key in IncludedFolders)
            {
                forRemove.Add(key);
            }
            foreach (string key in forRemove)
            {
                _allFolders.Remove(key);
            }
        }

        /// <summary>
        /// Registers every unseen segment as included, then fails on the first excluded one; with
        /// root "C:\Photos" (length 9), "C:\Photos\Trip\Day1\a.jpg" becomes segments Trip, Day1,
        /// a.jpg, the file name is skipped, and the result is false if Trip or Day1 is excluded; a
        /// path not longer than root plus one character makes Substring throw.
        /// </summary>
        public static bool IsNeededPath(string path)
        {
            // For a directory no segment is treated as a file name, so every segment is checked.
            var isDir = Directory.Exists(path);
            var fileName = isDir ? String.Empty : System.IO.Path.GetFileName(path);

            var checkPath = path.Substring(_rootPathLen + 1);
            var parts = checkPath.Split(Path.DirectorySeparatorChar);

            foreach (string part in parts)
            {
                if (part != fileName)
                {
                    if (!_allFolders.ContainsKey(part))
                        _allFolders[part] = true;
                }
            }

            foreach (string part in parts)
            {
                if (part != fileName)
                {
                    if (!_allFolders[part])
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// copy metadata from source to new FileInformation
        /// </summary>
        public static FileInformation Clone(FileInformation source, string newPath)
        {
            // The new instance goes through the same existence check and filter, so a missing
            // newPath throws; the copied strings then replace what the constructor derived.
            var newObj = new FileInformation(newPath);
            newObj.WidthAsString = source.WidthAsString;
            newObj.HeightAsString = source.HeightAsString;
            newObj.DurationAsString = source.DurationAsString;
            // Copies the normalized type from the getter, so the new instance holds a type name
            // such as "Bild" or "???" instead of its own extension.
            newObj.FileType = source.FileType;

            return newObj;
        }
    }
}
