/*
 * Works with Windows file paths that may exceed the classic 260-character limit by adding or
 * stripping the \\?\ and \\?\UNC\ long-path prefixes. It also resolves paths, tests them, reads
 * their attributes and deletes files, calling kernel32 directly when a path is too long for the
 * .NET file calls. Normalize is the hub: it resolves a path with GetFullPathName, checks the
 * result and returns it with or without a prefix. TryNormalize, GetFullPath, GetFileAttributes,
 * Exists and Delete all build on it. A separate group of checks rejects names containing forbidden
 * characters, reserved device names, or a trailing space or dot.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;

namespace WpfCommonLib
{
  public static class FilePathHelper
  {
    internal const int MAX_PATH = 260;
    /// <summary>
    /// Upper bound applied to the length GetFullPathName reports; a longer result is rejected as a
    /// filename-range error.
    /// </summary>
    internal const int MAX_LONG_PATH = 32000;

    /// <summary>
    /// True for a path starting with \\?\UNC\ in any letter case, or for anything Uri parses as an
    /// absolute UNC URI such as \\server\share; a drive path like C:\a parses as a file URI but is
    /// not UNC.
    /// </summary>
    public static bool IsUnc(string path)
    {
      return !string.IsNullOrEmpty(path) && path.StartsWith(FilePathHelper.Prefix.UNCLongPath, StringComparison.InvariantCultureIgnoreCase)
        || (Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && uri.IsUnc);
    }

    /// <summary>
    /// UNC paths are returned unchanged; any other path is resolved without a prefix and throws
    /// ArgumentException when it cannot be.
    /// </summary>
    public static string GetFullPath(string path)
    {
      return IsUnc(path) ? path : Normalize(path, false);
    }

    /// <summary>
    /// Throws ArgumentNullException or ArgumentException for null, empty, unresolvable, over-long
    /// or malformed UNC input, so callers that must not throw go through TryNormalize.
    /// </summary>
    internal static string Normalize(string path, bool withPrefix = true)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      if (path.Length == 0)
        throw new ArgumentException("'path' cannot be an empty", "path");

      // UNC input skips GetFullPathName entirely and only gains a prefix when it is long enough to
      // need one.
      if (FilePathHelper.IsUnc(path))
      {
        var normalized = FilePathHelper.AddPrefixIfNeeded(path);
        if (!withPrefix)
          return FilePathHelper.RemovePrefix(normalized);
        return normalized;
      }

      // Length plus one leaves room for the terminator; a relative path usually resolves to
      // something longer, which the first call then reports.
      var sb = new StringBuilder(path.Length + 1);
      var result = FilePathHelper.NativeMethods.GetFullPathName(
        path, (uint)sb.Capacity, sb, IntPtr.Zero);

      // When the buffer is too small, GetFullPathName returns the required size including the
      // terminating null, so the buffer grows to that size and the call is repeated.
      if (result > sb.Capacity)
      {
        sb.Capacity = (int)result;
        result = FilePathHelper.NativeMethods.GetFullPathName(
          path, result, sb, IntPtr.Zero);
      }

      // Zero means the call failed, and the Win32 error text becomes the exception message.
      if (result == 0)
        throw new ArgumentException(
          NativeMethodsHelper.Kernel32.GetLastErrorMessage(), "path");

      if (result > FilePathHelper.MAX_LONG_PATH)
        throw new ArgumentException(
          NativeMethodsHelper.Kernel32.GetErrorMessage(
            FilePathHelper.NativeMethods.ERROR_FILENAME_EXCED_RANGE), "path");

      // A result starting with \\ needs at least a server and a share segment; \\srv alone splits
      // into one part and is rejected.
      if (result > 2 && sb.ToString().StartsWith(@"\\"))
      {
        var parts = sb.ToString().Split(
          new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
        var validParts = parts.Length;
        if (validParts < 2)
          throw new ArgumentException(@"UNC path should be '\\server\name'");
      }

      // A non-UNC result always gets a prefix here, even a short one, and withPrefix false strips
      // it off again.
      var normalizedPath = FilePathHelper.AddPrefix(sb.ToString());
      if (!withPrefix)
        return FilePathHelper.RemovePrefix(normalizedPath);
      return normalizedPath;
    }

    /// <summary>
    /// ArgumentNullException derives from ArgumentException, so null, empty and unresolvable paths
    /// all give false, with result left null.
    /// </summary>
    public static bool TryNormalize(string path, bool withPrefix, out string result)
    {
      result = null;
      try
      {
        result = FilePathHelper.Normalize(path, withPrefix);
        return true;
      }
      catch (ArgumentException) { }
      return false;
    }

    /// <summary>
    /// Example: for \\srv\share\..., the server part \\srv\ is 6 characters, so the limit drops
    /// from 260 to 254 and a path of 254 or more characters gets the UNC prefix.
    /// </summary>
    internal static string AddPrefixIfNeeded(string path)
    {
      if (string.IsNullOrEmpty(path) ||
        path.StartsWith(FilePathHelper.Prefix.LongPath))
        return path;

      int limit = FilePathHelper.MAX_PATH;
      Uri uri;
      if (Uri.TryCreate(path, UriKind.Absolute, out uri) && uri.IsUnc)
      {
        var serverUncPrefix = string.Format(@"\\{0}\", uri.Host);
        limit -= serverUncPrefix.Length;
      }

      if (path.Length >= limit)
        return FilePathHelper.AddPrefix(path);

      return path;
    }

    /// <summary>
    /// Example: \\?\UNC\srv\share becomes \\srv\share and \\?\C:\a becomes C:\a; paths without a
    /// prefix are returned as they are.
    /// </summary>
    internal static string RemovePrefix(string normalizedPath)
    {
      if (string.IsNullOrEmpty(normalizedPath) ||
        !normalizedPath.StartsWith(FilePathHelper.Prefix.LongPath))
        return normalizedPath;

      if (normalizedPath.StartsWith(
        FilePathHelper.Prefix.UNCLongPath, StringComparison.InvariantCultureIgnoreCase))
        return string.Format(@"\\{0}", normalizedPath.Substring(
          FilePathHelper.Prefix.UNCLongPath.Length));

      return normalizedPath.Substring(FilePathHelper.Prefix.LongPath.Length);
    }

    /// <summary>
    /// Example: \\srv\share becomes \\?\UNC\srv\share and C:\a becomes \\?\C:\a; an already
    /// prefixed path is left alone.
    /// </summary>
    private static string AddPrefix(string path)
    {
      if (string.IsNullOrEmpty(path) ||
        path.StartsWith(FilePathHelper.Prefix.LongPath))
        return path;

      if (path.StartsWith(@"\\"))
        return FilePathHelper.Prefix.UNCLongPath + path.Substring(2);

      return FilePathHelper.Prefix.LongPath + path;
    }

    /// <summary>
    /// Info level 0 asks for the standard attribute block; on a normalize or API failure the result
    /// flag is false and the all-default empty structure is returned.
    /// </summary>
    public static NativeMethods.WIN32_FILE_ATTRIBUTE_DATA GetFileAttributes(
      string path, out bool result)
    {
      var data = new FilePathHelper.NativeMethods.WIN32_FILE_ATTRIBUTE_DATA();
      var normalizedPath = string.Empty;
      if (FilePathHelper.TryNormalize(path, true, out normalizedPath))
      {
        result = FilePathHelper.NativeMethods.GetFileAttributesEx(normalizedPath, 0, out data);
        if (!result)
          return NativeMethods.WIN32_FILE_ATTRIBUTE_DATA_Empty;
        return data;
      }
      result = false;
      return NativeMethods.WIN32_FILE_ATTRIBUTE_DATA_Empty;
    }

    /// <summary>
    /// Cuts the resolved, unprefixed path at its last / or \, so C:\a\b.txt gives C:\a; a result
    /// with no separator gives an empty string.
    /// </summary>
    public static string GetDirectoryName(string path)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      if (path.Length == 0)
        throw new ArgumentException("'path' cannot be an empty", "path");

      var normalizedPath = FilePathHelper.RemovePrefix(FilePathHelper.GetFullPath(path));
      var idx = Math.Max(normalizedPath.LastIndexOf(Path.DirectorySeparatorChar),
        normalizedPath.LastIndexOf(Path.AltDirectorySeparatorChar));
      if (idx < 0)
        return string.Empty;
      return normalizedPath.Substring(0, idx);
    }

    /// <summary>
    /// A UNC path is passed on unchanged, any other path in its prefixed form; isDirectory is only
    /// meaningful when the method returns true.
    /// </summary>
    public static bool Exists(string path, out bool isDirectory)
    {
      var normalizedPath = path;
      if ((FilePathHelper.IsUnc(path) ||
        FilePathHelper.TryNormalize(path, true, out normalizedPath)))
      {
        bool found;
        var data = FilePathHelper.GetFileAttributes(normalizedPath, out found);
        if (found)
        {
          isDirectory = FilePathHelper.HasDirectoryFlag(data.dwFileAttributes);
          return true;
        }
      }
      isDirectory = false;
      return false;
    }

    /// <summary>
    /// Below MAX_PATH this defers to File.Exists, which reports false for directories; longer paths
    /// go through the attribute lookup, which reports directories as well.
    /// </summary>
    public static bool Exists(string path)
    {
      bool temp = false;
      if (path.Length < FilePathHelper.MAX_PATH)
        return File.Exists(path); // .NET Framework の標準メソッド.
      return FilePathHelper.Exists(path, out temp);
    }

    /// <summary>
    /// Below MAX_PATH, File.Delete also returns true when the file was already absent; longer paths
    /// report the kernel32 result instead.
    /// </summary>
    public static bool Delete(string path)
    {
      if (path.Length < FilePathHelper.MAX_PATH)
      {
        File.Delete(path); // .NET Framework の標準メソッド.
        return true;
      }
      var normalizedPath = path;
      return (FilePathHelper.IsUnc(path) || FilePathHelper.TryNormalize(path, true, out normalizedPath))
        && NativeMethodsHelper.Kernel32.DeleteFile(normalizedPath);
    }

    internal static bool HasDirectoryFlag(FileAttributes attributes)
    {
      return ((attributes & FileAttributes.Directory) == FileAttributes.Directory);
    }

    public static bool ExistsAsFile(string path)
    {
      bool isDirectory;
      return FilePathHelper.Exists(path, out isDirectory) && !isDirectory;
    }

    public static bool ExistsAsDirectory(string path)
    {
      bool isDirectory;
      return (FilePathHelper.Exists(path, out isDirectory) && isDirectory);
    }

    /// <summary>
    /// The character class rejects any of " &lt; &gt; | : / ? *; backslash is not in it, so it only
    /// runs for file names.
    /// </summary>
    private static bool IsSafePathCore(string path, bool useFileInfo = true, bool useIllegal = true)
    {
      if (string.IsNullOrEmpty(path))
        return false;
      if (useIllegal && Regex.IsMatch(path, "[\"<>|:\\/\\?\\*]{1,}",
        RegexOptions.IgnoreCase))
        return false;
      // Rejects a reserved device name as a whole segment, at the start or after a separator and
      // followed by a dot, a separator or the end, so dir\nul.txt and COM1 fail.
      if (Regex.IsMatch(path, "(^|\\\\|\\/)(CON|PRN|AUX|NUL|COM[0-9]|LPT[0-9])(\\.|\\\\|\\/|$)",
        RegexOptions.IgnoreCase))
        return false;
      if (path.ToUpper() == "CLOCK$")
        return false;
      // A name ending in a space, or in a dot once surrounding spaces are trimmed, is rejected.
      if (path.EndsWith(" ") || path.Trim().EndsWith("."))
        return false;
      return true;
    }

    public static bool IsSafeLocalPath(string path)
    {
      if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        return false;
      return FilePathHelper.IsSafePathCore(path, true, false);
    }

    public static bool IsSafeLocalFileName(string name)
    {
      if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        return false;
      return FilePathHelper.IsSafePathCore(name);
    }

    public static bool IsSafeRemotePath(string path)
    {
      if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        return false;
      return FilePathHelper.IsSafePathCore(path, false, false);
    }

    public static bool IsSafeRemoteFileName(string name)
    {
      if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        return false;
      return FilePathHelper.IsSafePathCore(name, false);
    }

    /// <summary>
    /// Limits the UTF-8 encoding to 255 bytes; a kana character takes 3 bytes, so at most 85 of
    /// them fit.
    /// </summary>
    public static bool IsSafeByteCount(string name)
    {
      return (Encoding.UTF8.GetByteCount(name) <= 255);
    }

    public static class NativeMethods
    {
      internal const int ERROR_FILENAME_EXCED_RANGE = 206;

      [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern uint GetFullPathName(
        string lpFileName, uint nBufferLength, StringBuilder lpBuffer, IntPtr mustBeNull);

      [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
      internal static extern bool GetFileAttributesEx(string lpFileName,
        int fInfoLevelId, out WIN32_FILE_ATTRIBUTE_DATA fileData);

      [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
      internal static extern bool GetVolumeInformation(
        string RootPathName, StringBuilder VolumeNameBuffer, int VolumeNameSize,
        out uint VolumeSerialNumber, out uint MaximumComponentLength,
        out uint FileSystemFlags, StringBuilder FileSystemNameBuffer, int nFileSystemNameSize);

      public struct WIN32_FILE_ATTRIBUTE_DATA
      {
        public FileAttributes dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;

        public long FileSize
        {
          get
          {
            // Joins the two 32-bit halves; high 1 and low 0 give 4294967296 bytes.
            return (long)this.nFileSizeHigh << 32 | ((long)this.nFileSizeLow & (long)4294967295U);
          }
        }

        public DateTime LastWriteTime
        {
          get
          {
            // DateTime.FromFileTime converts the joined 64-bit FILETIME to local time.
            return DateTime.FromFileTime((long)ftLastWriteTime.dwHighDateTime << 32 |
              ((long)ftLastWriteTime.dwLowDateTime & (long)4294967295U));
          }
        }
      }

      /// <summary>
      /// Left at its default value, so its attributes are zero and HasDirectoryFlag reports false
      /// for it.
      /// </summary>
      public static readonly FilePathHelper.NativeMethods.WIN32_FILE_ATTRIBUTE_DATA WIN32_FILE_ATTRIBUTE_DATA_Empty;
    }

    internal static class Prefix
    {
      internal const string LongPath = @"\\?\";
      internal const string UNCLongPath = @"\\?\UNC\";
    }
  }
}
