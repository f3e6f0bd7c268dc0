using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Dazzle.DB;

namespace Dazzle.PNAgent {
  /// <summary>
  /// Cache-utilities that reads/write to the imagecache directory
  /// </summary>
  public static class ImageFileCache {

    /// <summary>
    /// One-pixel placeholder saved when Put gets no bitmap, so the key still maps to a real file.
    /// </summary>
    private static readonly Bitmap noBitmap = new Bitmap(1, 1);
    private static readonly string flagNoSuchObject = ":::::flagNoSuchObject";
    //
    // Static fields.
    private static Dictionary<string, string> cache;

    /// <summary>
    /// Populate the cache with key-filename mapping based on images already stored in file-cache
    /// </summary>
    private static void PopulateCache() {

      cache = new Dictionary<string, string>();

      // With no directory configured the cache stays empty and nothing is created.
      if (Config.ImageCacheDir != null) {
        if (!Directory.Exists(Config.ImageCacheDir)) {
          Directory.CreateDirectory(Config.ImageCacheDir);
        }

        foreach (string path in Directory.GetFiles(Config.ImageCacheDir)) {
          // Both extensions map to the same key; if both exist, whichever GetFiles lists last
          // wins, and that order is not guaranteed.
          if (path.EndsWith(".bmp")) {
            // Legacy cache format
            string filename = Utils.FilenameFromPath(path);
            string key = filename.Substring(0, filename.Length - 4);
            cache[key] = path;
          } else if (path.EndsWith(".png")) {
            string filename = Utils.FilenameFromPath(path);
            string key = filename.Substring(0, filename.Length - 4);
            cache[key] = path;
          }
        }
      }

    }

    /// <summary>
    /// Returns the Key (used in the cache) for the provided text
    /// </summary>
    public static string GetKey(string text) {
      // Same key scheme as RawImageCache, so the same text gives the same key in both caches.
      return RawImageCache.GetKey(text);
    }

    /// <summary>
    /// Returns the filename of the image stored under the provided key. If the image is not in the cache false is returned
    /// </summary>
    public static bool Get(string key, out string data) {
      string res = _Get(key);
      if (res == flagNoSuchObject) {
        data = null;
        return false;
      }
      data = res;
      return true;
    }

    /// <summary>
    /// Returns the filename of the image stored under the provided key. If the image is not in the cache null is returned
    /// </summary>
    public static string Get(string key) {
      string res = _Get(key);
      if (res == flagNoSuchObject)
        return null;
      return res;
    }

    /// <summary>
    /// Internal version
    /// </summary>
    private static string _Get(string key) {
      if (cache == null) {
        PopulateCache();
      }
      string res;
      // Returns the recorded path without checking that the file still exists.
      if (cache.TryGetValue(key, out res)) {
        return res;
      }
      return flagNoSuchObject;
    }

    /// <summary>
    /// Adds (or updates) the provided bitmap and returns the filename where it is stored, or null if saving fails
    /// </summary>
    public static string Put(string key, Bitmap data) {

      // Populate the cache if not yet done
      if (cache == null) {
        PopulateCache();
      }

      // Calculate path
      string path = Config.ImageCacheDir + Path.DirectorySeparatorChar + key;
      string pngPath = path + ".png";

      try {
        // If we have no bitmap, we insert a single blank px
        if (data == null) {
          data = noBitmap;
        }

        if (File.Exists(pngPath))
          File.Delete(pngPath);

        data.Save(pngPath, ImageFormat.Png);
        // Recorded only after Save succeeds; on failure null is returned and the key is not recorded.
        cache[key] = pngPath;
        return pngPath;
      } catch (Exception e) {
        Tracer.PNA.UninterestingError(e, "Failed to overwrite bitmap");
      }

      return null;
    }

    /// <summary>
    /// Deletes all objects from the cache
    /// </summary>
    public static void Flush() {
      // Files that could not be deleted are not reloaded, since PopulateCache runs only while the
      // cache is null.
      cache = new Dictionary<string, string>();
      if (Config.ImageCacheDir != null && Directory.Exists(Config.ImageCacheDir)) {
        foreach (string path in Directory.GetFiles(Config.ImageCacheDir)) {
          try {
            File.Delete(path);
          } catch (Exception) {
            // Ignore if file is in use
          }
        }
      }
    }
  }
}
