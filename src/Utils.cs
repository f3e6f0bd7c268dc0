using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dazzle.DB {
  /// <summary>
  /// Helpers for paths and cache keys
  /// </summary>
  public static class Utils {

    /// <summary>
    /// Returns the file-name part of the provided path
    /// </summary>
    public static string FilenameFromPath(string path) {
      return Path.GetFileName(path);
    }

    /// <summary>
    /// Returns an ID for the name that is the same in every process and on every machine: the
    /// SHA-256 of its UTF-8 bytes as lowercase hex, cut to length characters
    /// </summary>
    public static string StrongIDFromName(string name, int length) {
      using (SHA256 sha = SHA256.Create()) {
        StringBuilder id = new StringBuilder();
        foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(name))) {
          id.Append(b.ToString("x2"));
        }
        return id.ToString(0, length);
      }
    }
  }
}
