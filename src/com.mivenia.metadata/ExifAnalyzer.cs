/*
 * Runs an external command-line tool that sits next to the executing assembly, parses its
 * tab-separated output into Group/Name/Value items and keeps those items as the contents of the
 * analyzer list itself. Assigning Filename triggers Analyze. Analyze either takes a cheap path
 * (System.Drawing for common images, a shell helper for videos) or starts the tool through
 * ReadToolResults, which collects stdout and stderr on two threads. Lookups, group views and the
 * GPS parsers only read the stored list. GetGPSData and TimeShift start their own tool runs. The
 * character-set index and the two simple-analysis flags are static, so they are shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using com.mivenia.framework.common.logging;
using System.Drawing;
using com.mivenia.shell;

namespace com.mivenia.metadata
{
    /// <summary>
    /// The analyzer is itself the list of tags. Each assignment to Filename clears it and refills
    /// it, and every lookup below scans it in insertion order.
    /// </summary>
    public class ExifAnalyzer : List<ExifTagItem>
    {
        /// <summary>
        /// Only the file name of the tool; the static constructor joins it with the directory of
        /// the executing assembly.
        /// </summary>
        private const string ToolName = "et.exe";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExifAnalyzer));

        /// <summary>
        /// Extensions are lowercase and have no dot, because ContainsString compares exactly and
        /// GetFileExtension lowercases its result first.
        /// </summary>
        private static readonly string[] _videoExtensions = { "3gp", "aac", "ac3", "avi", "dvd", "flv", "ipod", "m1v", "m2v", "mkv", "mov", "mp2", "mp3", "mp4", "mpg", "ogg", "psp", "rm10", "rm20", "svcd", "swf", "wav", "wma", "wmv" };
        private static readonly string[] _imageExtensions = { "jpg", "tif", "bmp", "gif", "png", "jpeg" };
        /// <summary>
        /// Raw and special extensions count as images for IsImage but not for IsSimpleImage, so
        /// they always go to the external tool.
        /// </summary>
        private static readonly string[] _rawExtensions = { "crw", "orf", "nef", "cr2", "dng", "dcr", "dcs", "mrw", "mdc", "pef", "x3f", "raf", "kdc", "sr2" };
        private static readonly string[] _specialExtensions = { "pcx", "psd", "pcd" };

        private static readonly string ToolPath;
        /// <summary>
        /// The position in this array is what _indexCharacterSet stores. Index 0 is the default and
        /// adds no -charset arguments; it also serves as the fixed exif charset when another entry
        /// is chosen.
        /// </summary>
        private static readonly string[] characterSets = { "UTF8", "Arabic", "Baltic", "Cyrillic", "Greek", "Hebrew", "Latin", "Latin2", "MacCroatian", "MacCyrillic", "MacGreek", "MacIceland", "MacRoman", "MacRomanian", "MacTurkish", "MacLatin2", "Thai", "Turkish", "Vietnam" };
        /// <summary>
        /// Static, so SetCharacterSet affects every instance. GetTagInAllFonts also overwrites it
        /// while it runs.
        /// </summary>
        private static int _indexCharacterSet;

        /// <summary>
        /// Written by the reader threads in ReadToolResults and valid only for the most recent tool
        /// run, so calls on one instance must not overlap.
        /// </summary>
        private string _stdOut;
        private string _stdErr;
        private ProcessStartInfo _processStartInfo;
        private Process _activeProcess;

        private string _filename;

        /// <summary>
        /// Static: the two-argument constructor changes it for all instances, not only the one
        /// being built.
        /// </summary>
        public static bool SimpleAnalysis { get; set; }

        /// <summary>
        /// Starts true and is switched off for the rest of the process the first time the shell
        /// video helper throws.
        /// </summary>
        public static bool SimpleVideoAnalysis { get; set; }

        static ExifAnalyzer()
        {
            using (LogManager.GetTracer(Logger))
            {
                var assemblyLocation = Assembly.GetExecutingAssembly().Location;
                var assemblyDir = Path.GetDirectoryName(assemblyLocation) ?? ".";
                ToolPath = Path.Combine(assemblyDir, ToolName);

                SimpleAnalysis = false;
                SimpleVideoAnalysis = true;

                // A missing tool is only logged; the type still initializes and the failure shows
                // up later when ReadToolResults tries to start the process.
                if (!File.Exists(ToolPath))
                {
                    Logger.Error("Embedded exif tool nicht gefunden: " + ToolPath);
                }
                else
                {
                    Logger.Info("Verwende exif tool: " + ToolPath);
                }
            }
        }

        /// <summary>
        /// Assigning Filename runs Analyze at once, so the object comes back already filled. A path
        /// that does not exist is logged, Filename stays null and the list stays empty.
        /// </summary>
        public ExifAnalyzer(string fileName)
        {
            using (LogManager.GetTracer(Logger))
            {
                Filename = fileName;
            }
        }

        public ExifAnalyzer(string fileName, bool simpleAnalysis)
        {
            using (LogManager.GetTracer(Logger))
            {
                // The static flag is set before Filename so that the analysis started by the
                // setter already sees it.
                SimpleAnalysis = simpleAnalysis;
                Filename = fileName;
            }
        }

        public ExifAnalyzer()
        {
            using (LogManager.GetTracer(Logger))
            {
                // An empty name passes the setter's check; Analyze then clears the list and
                // returns without tags.
                Filename = string.Empty;
            }
        }

        /// <summary>
        /// For example "Photo.JPG" gives "jpg", and "photo" with no extension gives "".
        /// </summary>
        private static string GetFileExtension(string filename)
        {
            var ext = Path.GetExtension(filename);
            if (string.IsNullOrEmpty(ext))
            {
                return string.Empty;
            }
            ext = ext.ToLower();
            ext = ext.Substring(1);
            return ext;
        }

        private static bool ContainsString(string[] array, string item)
        {
            // Null or empty items never match, so files without an extension are neither images
            // nor videos.
            return !string.IsNullOrEmpty(item) && Array.IndexOf(array, item) > -1;
        }

        private static bool IsVideo(string extension)
        {
            return ContainsString(_videoExtensions, extension);
        }

        private static bool IsImage(string extension)
        {
            return ContainsString(_imageExtensions, extension) || ContainsString(_rawExtensions, extension) || ContainsString(_specialExtensions, extension);
        }

        private static bool IsSimpleImage(string extension)
        {
            return ContainsString(_imageExtensions, extension);
        }

        /// <summary>
        /// Returns true when tags were produced without the external tool; false means Analyze must
        /// run the tool. Width and height are stored under group "Exif" so that ExifData and
        /// HasExifData report them.
        /// </summary>
        private bool SimpleAnalyze(string extension)
        {
            if (SimpleAnalysis && IsSimpleImage(extension))
            {
                // Exceptions from loading the image are not caught here; they leave Analyze and
                // the Filename setter.
                using (var image = Image.FromFile(Filename))
                {
                    // A struct local assigned field by field; each Add stores a copy, so reusing
                    // the variable for the second tag leaves the first one unchanged.
                    ExifTagItem item;

                    item.Name = "ImageWidth";
                    item.Value = image.Width.ToString(CultureInfo.InvariantCulture);
                    item.Group = "Exif";
                    Add(item);

                    item.Name = "ImageHeight";
                    item.Value = image.Height.ToString(CultureInfo.InvariantCulture);
                    item.Group = "Exif";
                    Add(item);

                    return true;
                }
            }
            // The video shortcut needs both flags; with SimpleVideoAnalysis off, videos go to the
            // external tool.
            if (SimpleAnalysis && SimpleVideoAnalysis && IsVideo(extension))
            {
                try
                {
                    string duration;
                    string width;
                    string height;
                    // If the helper returns false, nothing is added and the method falls through
                    // to return false, so Analyze runs the tool instead.
                    if (miveniaShell.GetVideoAttributes(new FileInfo(Filename), out duration, out width, out height))
                    {
                        ExifTagItem item;

                        item.Name = "Duration";
                        item.Value = duration;
                        item.Group = "Exif";
                        Add(item);

                        item.Name = "ImageWidth";
                        item.Value = width;
                        item.Group = "Exif";
                        Add(item);

                        item.Name = "ImageHeight";
                        item.Value = height;
                        item.Group = "Exif";
                        Add(item);

                        return true;
                    }
                }
                catch
                {
                    // Any exception turns the shortcut off for all later files and instances. This
                    // file then still gets the full analysis because false is returned.
                    SimpleVideoAnalysis = false;
                }
            }
            return false;
        }

        private void Analyze()
        {
            using (LogManager.GetTracer(Logger))
            {
                // Clearing first means every early return below leaves an empty list rather than
                // the tags of the previous file.
                Clear();

                if (string.IsNullOrEmpty(Filename) || !File.Exists(Filename))
                {
                    return;
                }

                var cleanFilename = Path.GetFileNameWithoutExtension(Filename);

                // A name like ".hidden.jpg" yields ".hidden", and a file named just ".jpg" yields
                // "", so both are skipped.
                if (string.IsNullOrEmpty(cleanFilename) || cleanFilename.StartsWith("."))
                {
                    Logger.Info("Es werden keine Metadaten gesucht, da Dateiname mit . beginnt.");
                    return;
                }

                var extension = GetFileExtension(Filename);

                // Other extensions produce no tags and the tool is never started.
                if (!IsImage(extension) && !IsVideo(extension))
                {
                    return;
                }

                if (SimpleAnalyze(extension))
                {
                    return;
                }

                Logger.Debug("Analysiere EXIF Daten der Datei: " + Filename);

                // The parser below expects each output line to hold group, name and value
                // separated by tabs.
                var arguments = "-s -fast -G -t -m -q ";
                // A nonzero index adds the chosen charset plus "exif=" with the first entry; index
                // 0 leaves the tool at its defaults.
                if (_indexCharacterSet > 0)
                {
                    arguments += "-charset " + characterSets[_indexCharacterSet] + " ";
                    arguments += "-charset exif=" + characterSets[0] + " ";

                    Logger.Info("Verwende Zeichensatz: " + characterSets[_indexCharacterSet]);
                }

                // The path is quoted so that spaces survive the argument split.
                arguments += "\"" + Filename + "\"";

                var rawValues = ReadToolResults(arguments);
                // Consumes rawValues one line at a time, cutting each handled line off the front
                // until nothing is left.
                while (rawValues.Length > 0)
                {
                    // Lines end at '\r'; a remainder without one is handled as the final line.
                    int posCrLf = rawValues.IndexOf('\r');
                    if (posCrLf < 0) posCrLf = rawValues.Length;
                    var line = rawValues.Substring(0, posCrLf);

                    var posSeg1 = line.IndexOf('\t');
                    var posSeg2 = line.IndexOf('\t', posSeg1 + 1);
                    // Needs two tabs and a non-empty group. For example "Exif\tImageWidth\t4000"
                    // gives posSeg1 = 4 and posSeg2 = 15, so group "Exif", name "ImageWidth" and
                    // value "4000". Lines with fewer tabs are skipped.
                    if (posSeg1 > 0 && posSeg2 > 0)
                    {
                        var segment = line.Substring(0, posSeg1);
                        posSeg1++;
                        var name = line.Substring(posSeg1, posSeg2 - posSeg1);
                        posSeg2++;
                        var value = line.Substring(posSeg2, line.Length - posSeg2);

                        // Dieser Text wird durch et.exe Ergebnisse reingemixed wenn Charset nicht korrekt ist.
                        var indexOfUse = value.IndexOf(", use -b option to extract", StringComparison.Ordinal);
                        if (indexOfUse >= 0)
                        {
                            // 26 is the length of ", use -b option to extract", so exactly that
                            // phrase is cut, and only its first occurrence.
                            value = value.Remove(indexOfUse, 26);
                        }
                        
                        // Duplicate names from different groups are all kept in output order;
                        // name-only lookups return the first one.
                        Add(new ExifTagItem()
                        {
                            Name = name,
                            Value = value,
                            Group = segment
                        });
                    }

                    // Read till EOL and the other EOL character if present
                    if (posCrLf < rawValues.Length) posCrLf += (rawValues[posCrLf+1] == '\n') ? 2 : 1;
                    // Steps past "\r\n" or a lone '\r' before slicing off the handled line.
                    rawValues = rawValues.Substring(posCrLf, rawValues.Length - posCrLf);
                }
            }
        }

        /// <summary>
        /// Returns a label for display: "" for no name, "???" for dot-leading names, one of three
        /// fixed category words, or otherwise the bare lowercase extension (for example "psd").
        /// </summary>
        public static string GetFileTypeName(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return string.Empty;
              
            }
            var cleanFilename = Path.GetFileNameWithoutExtension(filename);
            if (string.IsNullOrEmpty(cleanFilename) || cleanFilename.StartsWith("."))
            {
                return "???";
            }
            var extension = GetFileExtension(filename);
            // Ordinary images are checked before raw and video; the special extensions match none
            // of the three and fall through to the extension itself.
            if (ContainsString(_imageExtensions, extension))
            {
                return "Bild";
            }
            if (ContainsString(_rawExtensions, extension))
            {
                return "Raw";
            }
            if (ContainsString(_videoExtensions, extension))
            {
                return "Video";
            }
            return extension;
        }

        /// <summary>
        /// Reads longitude, latitude and altitude into the string fields with three separate tool
        /// runs. This does not touch the tag list, so it works even when Analyze took the simple
        /// path.
        /// </summary>
        public bool GetGPSData()
        {
            using (LogManager.GetTracer(Logger))
            {
                // All three fields are reset first, so a missing file leaves them empty rather
                // than holding values from an earlier file.
                _gpsAltitudeAsString = _gpsLatitudeAsString = _gpsLongitudeAsString = "";
                if (string.IsNullOrEmpty(Filename) || !File.Exists(Filename))
                {
                    return false;
                }
                var arguments = "-S -s -n ";
                if (_indexCharacterSet > 0)
                {
                    arguments += "-charset " + characterSets[_indexCharacterSet] + " ";
                    arguments += "-charset exif=" + characterSets[0] + " ";
                }
                arguments += "-gpslongitude \"" + Filename + "\"";
                // The output is flattened: line breaks become spaces and the ends are trimmed,
                // leaving a single value string.
                _gpsLongitudeAsString = ReadToolResults(arguments);
                _gpsLongitudeAsString = _gpsLongitudeAsString.Replace('\r', ' ');
                _gpsLongitudeAsString = _gpsLongitudeAsString.Replace('\n', ' ');
                _gpsLongitudeAsString = _gpsLongitudeAsString.Trim();

                // ReadToolResults appends stderr to stdout, so a warning can take the place of the
                // value; any output starting with "warn" in any case is logged and cleared.
                if (_gpsLongitudeAsString.ToLower().StartsWith("warn"))
                {
                    Logger.Warn("Problem beim Ermitteln der GPS Longitude aus Datei " + Filename + ": " + _gpsLongitudeAsString);
                    _gpsLongitudeAsString = "";
                }

                arguments = "-S -s -n ";
                if (_indexCharacterSet > 0)
                {
                    arguments += "-charset " + characterSets[_indexCharacterSet] + " ";
                    arguments += "-charset exif=" + characterSets[0] + " ";
                }
                arguments += "-gpslatitude \"" + Filename + "\"";
                _gpsLatitudeAsString = ReadToolResults(arguments);
                _gpsLatitudeAsString = _gpsLatitudeAsString.Replace('\r', ' ');
                _gpsLatitudeAsString = _gpsLatitudeAsString.Replace('\n', ' ');
                _gpsLatitudeAsString = _gpsLatitudeAsString.Trim();

                if (_gpsLatitudeAsString.ToLower().StartsWith("warn"))
                {
                    Logger.Warn("Problem beim Ermitteln der GPS Latitude aus Datei " + Filename + ": " + _gpsLatitudeAsString);
                    _gpsLatitudeAsString = "";
                }

                arguments = "-S -s -n ";
                if (_indexCharacterSet > 0)
                {
                    arguments += "-charset " + characterSets[_indexCharacterSet] + " ";
                    arguments += "-charset exif=" + characterSets[0] + " ";
                }
                arguments += "-gpsaltitude \"" + Filename + "\"";
                _gpsAltitudeAsString = ReadToolResults(arguments);
                _gpsAltitudeAsString = _gpsAltitudeAsString.Replace('\r', ' ');
                _gpsAltitudeAsString = _gpsAltitudeAsString.Replace('\n', ' ');
                _gpsAltitudeAsString = _gpsAltitudeAsString.Trim();

                if (_gpsAltitudeAsString.ToLower().StartsWith("warn"))
                {
                    Logger.Warn("Problem beim Ermitteln der GPS Altitude aus Datei " + Filename + ": " + _gpsAltitudeAsString);
                    _gpsAltitudeAsString = "";
                }

                // Success needs only latitude and longitude; an empty altitude does not make the
                // result false.
                return !string.IsNullOrEmpty(_gpsLatitudeAsString) && !string.IsNullOrEmpty(_gpsLongitudeAsString);
            }
        }

        /// <summary>
        /// Thread body: ReadToEnd blocks until the process closes stderr.
        /// </summary>
        private void CheckErrorsOfToolThread()
        {
            using (LogManager.GetTracer(Logger))
            {
                if (_activeProcess != null)
                {
                    _stdErr = _activeProcess.StandardError.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Thread body: ReadToEnd blocks until the process closes stdout.
        /// </summary>
        private void CheckOutputOfToolThread()
        {
            using (LogManager.GetTracer(Logger))
            {
                if (_activeProcess != null)
                {
                    _stdOut = _activeProcess.StandardOutput.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Runs the tool once with args and returns stdout followed by stderr. Both streams are
        /// drained on their own threads so that neither pipe can fill and block the child while
        /// this thread waits for it to exit.
        /// </summary>
        private string ReadToolResults(string args)
        {
            using (LogManager.GetTracer(Logger))
            {
                this._processStartInfo = new ProcessStartInfo(ToolPath, args)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };

                Thread stderrThread = new Thread(this.CheckErrorsOfToolThread);
                Thread stdoutThread = new Thread(this.CheckOutputOfToolThread);

                // The threads are started only after this assignment, because their bodies read
                // _activeProcess.
                _activeProcess = Process.Start(_processStartInfo);

                // Both redirect flags are set just above, so both threads always start.
                if (_processStartInfo.RedirectStandardError) stderrThread.Start();
                if (_processStartInfo.RedirectStandardOutput) stdoutThread.Start();

                // Waiting for exit and then joining both threads ensures _stdOut and _stdErr are
                // complete before they are joined together.
                _activeProcess.WaitForExit();
                stderrThread.Join();
                stdoutThread.Join();

                return _stdOut + _stdErr;
            }
        }

        /// <summary>
        /// Matches charset exactly and case-sensitively against characterSets. "Cyrillic" gives
        /// index 3, and an unknown name falls back to 0. Already loaded instances keep their tags
        /// until they are analyzed again.
        /// </summary>
        public static void SetCharacterSet(string charset)
        {
            using (LogManager.GetTracer(Logger))
            {
                var index = 0;
                _indexCharacterSet = 0;
                foreach (var t in characterSets)
                {
                    if (t != charset)
                    {
                        index++;
                        continue;
                    }
                    _indexCharacterSet = index;
                    break;
                }
                Logger.Info("Gewählter Characterset: " + characterSets[_indexCharacterSet]);
            }
        }

        public static void ResetSetCharacterSet()
        {
            using (LogManager.GetTracer(Logger))
            {
                _indexCharacterSet = 0;
                Logger.Info("Gewählter Characterset: " + characterSets[_indexCharacterSet]);
            }
        }

        /// <summary>
        /// Shifts DateTimeOriginal in the file in place. A call with every part zero instead copies
        /// CreateDate into DateTimeOriginal. The tag list is not re-read, so DateTimeOriginal here
        /// keeps the old value until Filename is assigned again.
        /// </summary>
        public void TimeShift(int years, int months, int days, int hours, int minutes, int seconds)
        {
            using (LogManager.GetTracer(Logger))
            {
                var negativeValues = years < 0 || months < 0 || days < 0 || hours < 0 || minutes < 0 || seconds < 0;
                var empty = years == 0 && months == 0 && days == 0 && hours == 0 && minutes == 0 && seconds == 0;
                // Mixed signs are split into two runs. For example (0,0,1,-2,0,0) first shifts by
                // +1 day, then by -2 hours.
                if (negativeValues && (years > 0 || months > 0 || days > 0 || hours > 0 || minutes > 0 || seconds > 0))
                {
                    TimeShift(Math.Max(years, 0), Math.Max(months, 0), Math.Max(days, 0), Math.Max(hours, 0), Math.Max(minutes, 0), Math.Max(seconds, 0));
                    TimeShift(Math.Min(years, 0), Math.Min(months, 0), Math.Min(days, 0), Math.Min(hours, 0), Math.Min(minutes, 0), Math.Min(seconds, 0));
                    return;
                }
                // Both runs with negative parts use "-=" together with the absolute values made
                // just below.
                var arguments = negativeValues ? "\"-DateTimeOriginal-=" : "\"-DateTimeOriginal+=";
                if (negativeValues)
                {
                    years *= -1;
                    months *= -1;
                    days *= -1;
                    hours *= -1;
                    minutes *= -1;
                    seconds *= -1;
                }
                if (empty)
                {
                    // Quotes and trailing backslashes are stripped so the value can sit inside the
                    // quoted argument; a missing CreateDate gives an empty assignment.
                    var createDate = CreateDate.Replace("\"", string.Empty).TrimEnd('\\');
                    arguments = "\"-DateTimeOriginal=" + createDate + "\" \"" + Filename + "\" -overwrite_original";
                }
                else
                {
                    // For example (1,0,2,3,0,0) gives "-DateTimeOriginal+=1:0:2 3:0:0" followed by
                    // the quoted path.
                    arguments = arguments + years + ":" + months + ":" + days + " " + hours + ":" + minutes + ":" + seconds + "\" \"" + Filename + "\" -overwrite_original";
                }
                var ret = ReadToolResults(arguments);
                ret = ret.Replace('\r', ' ');
                ret = ret.Replace('\n', ' ');
                ret = ret.Replace("  ", " ");
                ret = ret.Trim();

                // Success is judged only by this exact text after line breaks are turned into
                // spaces, double spaces merged and the ends trimmed.
                if (ret != "1 image files updated")
                {
                    Logger.Warn("Problem beim Timeshft: " + arguments + " liefert: " + ret);
                }
                else
                {
                    Logger.Info("Timeshift: " + arguments + " liefert: " + ret);
                }
            }
        }

        /// <summary>
        /// Runs Analyze once for each of the 19 character sets and returns "charset#tag#value"
        /// strings in array order. Each pass uses a new tool run, except where SimpleAnalyze
        /// answers.
        /// </summary>
        public IEnumerable<string> GetTagInAllFonts(string tagName)
        {
            using (LogManager.GetTracer(Logger))
            {
                var result = new List<string>();
                var originalCharset = CurrentCharacterSetIndex;
                for (var i = 0; i < characterSets.Length; i++)
                {
                    _indexCharacterSet = i;
                    Analyze();
                    var value = GetTagByNameIgnoreCase(tagName);
                    var charset = characterSets[i];
                    result.Add(charset + "#" + tagName + "#" + value);
                }
                // Only the static index is restored; the list keeps the tags from the last pass.
                _indexCharacterSet = originalCharset;
                return result;
            }
        }

        /// <summary>
        /// Returns the trimmed value of the first tag whose name matches in any case, or "" when
        /// the list is empty or nothing matches. The first element is tried before the scan, and
        /// the final check tells a real match from the unmatched first element.
        /// </summary>
        public string GetTagByNameIgnoreCase(string exifTagName)
        {
            using (LogManager.GetTracer(Logger))
            {
                if (HasMetaData)
                {
                    var found = this[0];
                    if (!found.Name.Equals(exifTagName, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var fetchedTag in this)
                        {
                            if (!fetchedTag.Name.Equals(exifTagName, StringComparison.OrdinalIgnoreCase)) continue;
                            found = fetchedTag;
                            break;
                        }
                    }
                    if (found.Name.Equals(exifTagName, StringComparison.OrdinalIgnoreCase))
                    {
                        return found.Value.Trim();
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Same search as GetTagByNameIgnoreCase, but name and group must both match, ignoring
        /// case.
        /// </summary>
        public string GetTagByNameAndSectionIgnoreCase(string tagName, string tagSection)
        {
            using (LogManager.GetTracer(Logger))
            {
                if (HasMetaData)
                {
                    var found = this[0];
                    if (!found.Name.Equals(tagName, StringComparison.OrdinalIgnoreCase) ||
                        !found.Group.Equals(tagSection, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var fetchedTag in this)
                        {
                            if (fetchedTag.Name.Equals(tagName, StringComparison.OrdinalIgnoreCase) &&
                                fetchedTag.Group.Equals(tagSection, StringComparison.OrdinalIgnoreCase))
                            {
                                found = fetchedTag;
                                break;
                            }
                        }
                    }
                    if (found.Name.Equals(tagName, StringComparison.OrdinalIgnoreCase) &&
                        found.Group.Equals(tagSection, StringComparison.OrdinalIgnoreCase))
                    {
                        return found.Value.Trim();
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Exposes the internal array itself, so callers must not write to it: positions are what
        /// the stored index refers to.
        /// </summary>
        public static string[] CharacterSets { get { return characterSets; } }

        public static int CurrentCharacterSetIndex { get { return _indexCharacterSet; } }

        public bool HasMetaData { get { return Count > 0; } }

        /// <summary>
        /// These Has properties stop enumerating at the first match instead of counting.
        /// </summary>
        public bool HasFileData { get { return FileData.GetEnumerator().MoveNext(); } }

        public bool HasExifData { get { return ExifData.GetEnumerator().MoveNext(); } }

        /// <summary>
        /// Both coordinates must parse into arrays and both reference tags must be non-empty; each
        /// access re-scans the list and parses again.
        /// </summary>
        public bool HasGpsData { get { return GPSLatitude != null && !String.IsNullOrEmpty(GPSLatitudeRef) && GPSLongitude != null && !String.IsNullOrEmpty(GPSLongitudeRef); } }

        public bool HasXmpData { get { return XmpData.GetEnumerator().MoveNext(); } }

        public bool HasMakerNotesData { get { return MakerNotesData.GetEnumerator().MoveNext(); } }

        public bool HasCompositeData { get { return CompositeData.GetEnumerator().MoveNext(); } }

        /*
          * Not so interesting information about the file, has to be always present in the EXIF data
         */
        public IEnumerable<ExifTagItem> FileData
        {
            // Lazy: each enumeration re-scans the current list, so it reflects later reanalysis.
            get
            {
                foreach (var fetchedTag in this)
                {
                    if (fetchedTag.Group.Equals("File", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return fetchedTag;
                    }
                }
            }
        }

        /*
         * Interesting information about the implemented EXIF specification
        */
        public IEnumerable<ExifTagItem> ExifData
        {
            get
            {
                foreach (var fetchedTag in this)
                {
                    if (fetchedTag.Group.Equals("Exif", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return fetchedTag;
                    }
                }
            }
        }


        /*
        * Interesting information about the implemented Gps Tag
       */
        public IEnumerable<ExifTagItem> GpsData
        {
            // Selects by name prefix, not by group, so GPS tags from any group are included.
            get
            {
                foreach (var fetchedTag in this)
                {
                    if (fetchedTag.Name.StartsWith("GPS", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return fetchedTag;
                    }
                }
            }
        }

        /*
         * Interesting information about the XMP specification
        */
        public IEnumerable<ExifTagItem> XmpData
        {
            get
            {
                foreach (var fetchedTag in this)
                {
                    if (fetchedTag.Group.Equals("XMP", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return fetchedTag;
                    }
                }
            }
        }

        /*
        * Information from camera manufacturer provided fields
       */
        public IEnumerable<ExifTagItem> MakerNotesData
        {
            get
            {
                foreach (var fetchedTag in this)
                {
                    if (fetchedTag.Group.Equals("MakerNotes", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return fetchedTag;
                    }
                }
            }
        }

        /*
        * Not so interesting composite data
       */
        public IEnumerable<ExifTagItem> CompositeData
        {
            get
            {
                foreach (var fetchedTag in this)
                {
                    if (fetchedTag.Group.Equals("Composite", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return fetchedTag;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a double[3] of degrees, minutes and seconds, or null when the tag is missing or
        /// cannot be parsed.
        /// </summary>
        public object GPSLatitude
        {
            get
            {
                using (LogManager.GetTracer(Logger))
                {
                    var tagString = GetTagByNameIgnoreCase("GPSLatitude");

                    if (!string.IsNullOrEmpty(tagString))
                    {
                        try
                        {
                            // Token 1 is skipped, and the last character of tokens 2 and 3 is
                            // removed. For example "48 deg 8' 22.50\"" gives {48, 8, 22.5}. Fewer
                            // tokens throw, and the exception is logged and turned into null.
                            var values = tagString.Split(' ');
                            var gpsMetric = new double[3];
                            gpsMetric[0] = double.Parse(values[0], CultureInfo.InvariantCulture);
                            gpsMetric[1] = double.Parse(values[2].Remove(values[2].Length - 1), CultureInfo.InvariantCulture);
                            gpsMetric[2] = double.Parse(values[3].Remove(values[3].Length - 1), CultureInfo.InvariantCulture);
                            return gpsMetric;
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Fehler beim Zugriff auf GPSLatitude: " + e.Message);
                        }
                    }
                    return null;
                }
            }
        }

        public string GPSLatitudeRef
        {
            get { return GetTagByNameIgnoreCase("GPSLatitudeRef"); }
        }

        /// <summary>
        /// Same parsing as GPSLatitude, applied to the GPSLongitude tag.
        /// </summary>
        public object GPSLongitude
        {
            get
            {
                using (LogManager.GetTracer(Logger))
                {
                    var tagString = GetTagByNameIgnoreCase("GPSLongitude");

                    if (!string.IsNullOrEmpty(tagString))
                    {
                        try
                        {
                            var values = tagString.Split(' ');
                            var gpsMetric = new double[3];
                            gpsMetric[0] = double.Parse(values[0], CultureInfo.InvariantCulture);
                            gpsMetric[1] = double.Parse(values[2].Remove(values[2].Length - 1), CultureInfo.InvariantCulture);
                            gpsMetric[2] = double.Parse(values[3].Remove(values[3].Length - 1), CultureInfo.InvariantCulture);
                            return gpsMetric;
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Fehler beim Zugriff auf GPSLongitude: " + e.Message);
                        }
                    }
                    return null;
                }
            }
        }

        public string GPSLongitudeRef
        {
            get { return GetTagByNameIgnoreCase("GPSLongitudeRef"); }
        }

        public string DateTimeOriginal
        {
            get { return GetTagByNameIgnoreCase("DateTimeOriginal"); }
        }

        public string CreateDate
        {
            // TimeShift reads this when called with all zero parts.
            get { return GetTagByNameIgnoreCase("CreateDate"); }
        }

        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                using (LogManager.GetTracer(Logger))
                {
                    // A path that does not exist is logged and ignored: the old file name and the
                    // old tags stay.
                    if (!string.IsNullOrEmpty(value) && !File.Exists(value))
                    {
                        Logger.Error("Ungültige Datei: " + value);
                        return;
                    }
                    _filename = value;
                    // Every accepted assignment reanalyzes, even when the value is unchanged.
                    Analyze();
                }
            }
        }


        /// <summary>
        /// Filled only by GetGPSData, independent of the tag list; empty until that runs.
        /// </summary>
        private string _gpsLatitudeAsString = string.Empty;
        public string GPSLatitudeAsString
        {
            get { return _gpsLatitudeAsString; }
        }

        private string _gpsAltitudeAsString = string.Empty;
        public string GPSAltitudeAsString
        {
            get { return _gpsAltitudeAsString; }
        }

        private string _gpsLongitudeAsString = string.Empty;
        public string GPSLongitudeAsString
        {
            get { return _gpsLongitudeAsString; }
        }
    }
}
