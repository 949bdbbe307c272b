/*
 * String-based path helpers that split, join and resolve paths by searching for the platform's
 * primary and alternate directory separators and the volume separator, rather than relying on most
 * System.IO.Path methods. Most members build on EndsWithSeparator, LastSeparatorIndex and
 * LastSeparatorOrVolumeIndex. GetDirectoryName returns a parent that ends with a separator, and
 * ResolveRelativePath and TryGetRelativePath rely on that when they concatenate segments. A few
 * members wrap file reads, writes and invalid-character checks; every method is static and no
 * state is shared.
 */
using System;
using System.IO;
namespace Acoustics
{
    public class PathHelper
    {
        public static bool EndsWithSeparator(string path)
        {
            // Both separators are checked because paths may mix them, so on Windows both "C:/dir/"
            // and "C:\dir\" count as ending with a separator.
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) || path.EndsWith(Path.AltDirectorySeparatorChar.ToString());
        }

        public static string TrimTrailingSeparator(string path)
        {
            if (EndsWithSeparator(path))
                return path.Substring(0, path.Length - 1);
            return path;
        }

        public static string AddTrailingSeparator(string path)
        {
            if (EndsWithSeparator(path))
                return path;
            // Inserting at Length appends, always using the primary separator, so on Windows "a"
            // becomes "a\".
            return path.Insert(path.Length, Path.DirectorySeparatorChar.ToString());
        }

        public static int LastSeparatorIndex(string path)
        {
            int i = path.LastIndexOf(Path.DirectorySeparatorChar);
            int j = path.LastIndexOf(Path.AltDirectorySeparatorChar);
            // LastIndexOf yields -1 when a character is absent, so this returns the larger index,
            // or -1 if neither separator occurs.
            if (j > i)
                return j;
            return i;
        }

        public static int LastSeparatorOrVolumeIndex(string path)
        {
            int i = LastSeparatorIndex(path);
            // The volume separator also counts as a boundary, so in "C:file.txt" the split falls
            // at index 1.
            int j = path.LastIndexOf(Path.VolumeSeparatorChar);
            if (j > i)
                return j;
            return i;
        }

        /// <returns>extension, empty string for directories</returns>
        public static string GetExtension(string path, bool includeDot)
        {
            if (path == null)
                return "";
            if (path == "")
                return "";
            int lastDot = path.LastIndexOf(".");
            int lastSeparator = LastSeparatorOrVolumeIndex(path);
            // A dot at or before the last boundary belongs to a directory or is absent (-1 <= -1),
            // so "dir.v2/file" has no extension.
            if (lastDot <= lastSeparator)
                return "";
            if (lastDot >= 0)
            {
                string ext = path.Substring(lastDot);
                if (includeDot)
                    return ext;
                // For "a/b.txt" this gives "txt", or ".txt" with includeDot; a trailing dot in
                // "a." gives "" or ".".
                return ext.Substring(1);
            }

            return "";
        }

        public static string GetFileName(string p_path//file name with extension
            )
        {
            var i = LastSeparatorOrVolumeIndex(p_path);
            if (i < 0)
                i = p_path.LastIndexOf(Path.VolumeSeparatorChar);
            if (i < 0)
                return p_path;
            // "C:\x\y.txt" gives "y.txt"; a path ending in a separator gives "".
            return p_path.Substring(i + 1);
        }

        public static string GetFileNameWithoutExtension(string path
            )
        {
            var a = GetFileName(path);
            // Only the last dot is cut, so "a.tar.gz" becomes "a.tar".
            var i = a.LastIndexOf(".");
            if (i < 0)
                return a;
            return a.Substring(0, i);
        }

        public static string GetContainingDirectory(string path
            )
        {
            if (path == "")
                return "";
            if (path == null)
                return "";
            // A path ending in a separator is treated as the directory itself and returned
            // unchanged; otherwise the parent is returned with a trailing separator.
            if (EndsWithSeparator(path))
                return path;
            return GetDirectoryName(path);
        }

        public static string RemoveExtension(string path
            )
        {
            if (!Path.HasExtension(path))
                return path;
            // Path.HasExtension looks only at the file name, so the last dot lies in the name:
            // "dir/a.b.c" becomes "dir/a.b".
            return path.Substring(0, path.LastIndexOf("."));
        }

        /// <summary>
        /// Determine if a file exists at the path
        /// </summary>
        public static bool FileExists(string path)
        {
            if (!System.IO.File.Exists(path))
                return false;
            return true;
        }

        public static string ChangeExtension(string path, string p_newExt
            )
        {
            var a = GetExtension(path, false);
            // The comparison is case-sensitive, so "TXT" against "txt" still rewrites. "a.wav"
            // with "mp3" gives "a.mp3"; with no extension "a" gives "a.mp3".
            if (a != p_newExt)
                return RemoveExtension(path) + "." + p_newExt;
            return path;
        }

        public static string ResolveRelativePath(string path, string pathTo
            )
        {
            // Normalizing pathTo first lets each branch below concatenate without doubling or
            // dropping a separator.
            pathTo = AddTrailingSeparator(pathTo);
            if (path == "")
                return "";
            // Any colon marks the path as already rooted, and it is returned as-is.
            var indOfDisk = path.IndexOf(":");
            if (indOfDisk >= 0)
                return path;
            // A leading separator is resolved against pathTo rather than a drive root: "/x" with
            // "C:\d" gives "C:\d\x".
            if (path.StartsWith(Path.DirectorySeparatorChar.ToString()))
                return pathTo + path.Substring(1, path.Length - 1);
            if (path.StartsWith(Path.AltDirectorySeparatorChar.ToString()))
                return pathTo + path.Substring(1, path.Length - 1);
            if (path.StartsWith("." + Path.DirectorySeparatorChar.ToString()))
                return pathTo + path.Substring(2, path.Length - 2);
            if (path.StartsWith("." + Path.AltDirectorySeparatorChar.ToString()))
                return pathTo + path.Substring(2, path.Length - 2);
            // Only one leading ".." is consumed: "..\x" with "C:\a\b" gives
            // GetDirectoryName("C:\a\b\") = "C:\a\" plus "x", that is "C:\a\x".
            if (path.StartsWith(".." + Path.DirectorySeparatorChar.ToString()))
                return GetDirectoryName(pathTo) + path.Substring(3, path.Length - 3);
            if (path.StartsWith(".." + Path.AltDirectorySeparatorChar.ToString()))
                return GetDirectoryName(pathTo) + path.Substring(3, path.Length - 3);
            return pathTo + path;
        }

        public static bool HasNoVolumeSeparator(string p_path)
        {
            return !p_path.Contains(Path.VolumeSeparatorChar.ToString());
        }

        public static bool TryGetRelativePath(string path, string dirTo, out string resultedPathTo
            )
        {
            // On failure the out value stays the original path.
            resultedPathTo = path;
            if (dirTo == "")
                return false;
            // Both directories are trimmed and end with a separator, so the prefix tests below
            // stop at directory boundaries and "C:\a\" does not match "C:\ab\".
            var dirFrom = AddTrailingSeparator(GetContainingDirectory(path).Trim());
            dirTo = AddTrailingSeparator(dirTo.Trim());

            if (dirFrom.Equals(dirTo, StringComparison.CurrentCulture))
            {
                resultedPathTo = GetFileName(path);
                return true;
            }
            if (dirFrom.StartsWith(dirTo, StringComparison.CurrentCulture))
            {
                resultedPathTo = GetFileName(path);
                // With dirTo "C:\a\" and path "C:\a\b\f.txt", the remainder is "b\" and the result
                // is ".\b\f.txt".
                resultedPathTo = AddTrailingSeparator(".") + dirFrom.Substring(dirTo.Length) + resultedPathTo;
                return true;
            }
            // Only one level up is tried: dirTo "C:\a\c\" gives "C:\a\", so "C:\a\b\f.txt" becomes
            // "..\b\f.txt"; deeper relations return false.
            var temp = GetDirectoryName(dirTo);
            if (dirFrom.StartsWith(temp, StringComparison.CurrentCulture))
            {
                resultedPathTo = GetFileName(path);
                resultedPathTo = AddTrailingSeparator("..") + dirFrom.Substring(temp.Length) + resultedPathTo;
                return true;
            }
            return false;
        }

        public static string GetDirectoryName(string path
            )
        {
            path = TrimTrailingSeparator(path);
            // The loop body returns on its first pass.
            for (; ; )
            {
                int i = path.LastIndexOf(Path.DirectorySeparatorChar);
                int j = path.LastIndexOf(Path.AltDirectorySeparatorChar);
                if (i >= 0 || j >= 0)
                {
                    if (j > i)
                        i = j;
                    // "C:\a\b.txt" gives "C:\a\"; a string without separators, such as "file", is
                    // itself returned as a directory, "file\".
                    return AddTrailingSeparator(path.Substring(0, i));
                }
                else
                    return AddTrailingSeparator(path);
            }
        }

        public static string GetLastSegmentWithSeparator(string path
                )
        {
            path = TrimTrailingSeparator(path);
            for (; ; )
            {
                int i = path.LastIndexOf(Path.DirectorySeparatorChar);
                int j = path.LastIndexOf(Path.AltDirectorySeparatorChar);
                if (i >= 0 || j >= 0)
                {
                    if (j > i)
                        i = j;
                    // The segment keeps its leading separator: "C:\a\b\" gives "\b", and a path
                    // with no separator gives "".
                    return path.Substring(i);
                }
                else
                    return "";
            }
        }

        public static bool TryReadAllBytes(string path, out byte[] returnValue)
        {
            returnValue = null;
            try
            {
                if (!File.Exists(path))
                {
                    // A missing file yields an empty array and false; an exception yields false
                    // with the array left null or allocated.
                    returnValue = new byte[0];
                    return false;
                }
                using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var length = fs.Length;
                    returnValue = new byte[length];
                    fs.Read(returnValue, 0, (int)length);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static bool WriteAllBytes(string path, byte[] bytes)
        {
            // FileMode.Create creates or truncates the file; exceptions propagate, so true is
            // returned only once the write completes.
            using (var fs = File.Open(path, FileMode.Create))
                fs.Write(bytes, 0, bytes.Length);
            return true;
        }

        public static bool ContainsInvalidPathChars(string dir)
        {
            if (dir.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return true;
            return false;
        }

        public static bool ContainsInvalidFileNameChars(string filename)
        {
            if (filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return true;
            return false;
        }

        public static bool IsValidPath(string path
            )
        {
            // The directory part and the file name are checked against separate invalid-character
            // sets; a path ending in a separator has an empty name, which passes.
            if (ContainsInvalidPathChars(GetContainingDirectory(path))) return false;
            if (ContainsInvalidFileNameChars(GetFileName(path))) return false;
            return true;
        }
    }
}
