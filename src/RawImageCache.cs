using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Dazzle.DB;

namespace Dazzle.PNAgent {

  /// <summary>
  /// Cache of text documents
  /// </summary>
  public static class RawImageCache {

    /// <summary>
    /// Sentinel stored in place of the text for a key whose file exists but has not been read yet,
    /// so startup lists the files without reading them.
    /// </summary>
    private static readonly string flagExists = ":::::flagExists";
    /// <summary>
    /// Sentinel for a miss; the public Get overloads turn it into false or null.
    /// </summary>
    private static readonly string flagNoSuchObject = ":::::flagNoSuchObject";
    //
    // Static fields.
    private static Dictionary<string, string> cache;

    /// <summary>
    /// Populate the cache with the keys of documents already stored in file-cache
    /// </summary>
    private static void PopulateCache() {

      cache = new Dictionary<string, string>();

      if (!Directory.Exists(Config.RawCacheDir)) {
        Directory.CreateDirectory(Config.RawCacheDir);
        return;
      }

      foreach (string path in Directory.GetFiles(Config.RawCacheDir)) {
        if (path.EndsWith(".raw")) {
          string filename = Utils.FilenameFromPath(path);
          // Strips the four-character ".raw" extension, e.g. "abc.raw" becomes key "abc".
          string key = filename.Substring(0, filename.Length - 4);
          cache[key] = flagExists;
        }
      }
    }

    /// <summary>
    /// Returns the Key (used in the cache) for the provided text
    /// </summary>
    public static string GetKey(string text) {
      return Utils.StrongIDFromName(text, 20);
    }

    /// <summary>
    /// Attempt to retrieve value from the cache. If value is not present, returns false
    /// </summary>
    /// <param name="key">Key in hashtable</param>
    /// <param name="data">Data that is in cache, null if not found</param>
    /// <returns>true if found, false if not</returns>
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
    /// Attempt to retrieve value from the cache. If value is not present, returns null
    /// </summary>
    /// <param name="key">Key in hashtable</param>
    /// <returns>Raw data or null</returns>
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
      string data;
      if (cache.TryGetValue(key, out data)) {
        if (data == flagExists) {
          string path = Config.RawCacheDir + Path.DirectorySeparatorChar + key;
          try {
            if (File.Exists(path + ".raw")) {
              data = File.ReadAllText(path + ".raw");
            } else {
              data = flagNoSuchObject;
            }
          } catch (Exception) {
            data = flagNoSuchObject;
          }
          // Replaces the sentinel with the content or the miss marker, so each file is read at
          // most once; a failed read stays a miss until Put stores the key again.
          cache[key] = data;
        }
        return data;
      }
      // Keys not found on disk at startup and never Put are misses without touching the disk.
      return flagNoSuchObject;
    }

    /// <summary>
    /// Add (or overwrite) the data described by key
    /// </summary>
    /// <param name="key">Key that described the data (obtained from GetKey()</param>
    /// <param name="data">Value to associate with the key</param>
    public static void Put(string key, string data) {

      // Populate the cache if not yet done
      if (cache == null) {
        PopulateCache();
      }
      // Memory is updated before the write, so the value is still served in this process if saving
      // the file fails.
      cache[key] = data;

      // Save to the file-cache
      string path = Config.RawCacheDir + Path.DirectorySeparatorChar + key;
      string txtPath = path + ".raw";
      try {
        if (File.Exists(txtPath))
          File.Delete(txtPath);
        File.WriteAllText(txtPath, data, Encoding.UTF8);
      } catch (Exception e) {
        Tracer.PNA.Error(e, "Failed to write txt to cache");
      }
    }

    /// <summary>
    /// Deletes all objects from the cache
    /// </summary>
    public static void Flush() {
      // The cache is not rebuilt from disk afterwards, so files that could not be deleted stay
      // invisible until the process restarts.
      cache = new Dictionary<string, string>();
      if (Directory.Exists(Config.RawCacheDir)) {
        foreach (string path in Directory.GetFiles(Config.RawCacheDir)) {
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
