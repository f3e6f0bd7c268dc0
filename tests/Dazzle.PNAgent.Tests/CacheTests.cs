/*
 * Tests the two static caches against a temporary directory of their own. xUnit builds a new
 * CacheTests for each test, so the constructor and Dispose wrap every test. The constructor points
 * Config at raw and images subdirectories of that root and clears each cache's in-memory state
 * through reflection, so no test sees entries from an earlier one. The tests cover round trips,
 * key stability, reloading from disk, flushing, and tracing when a write fails.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using Dazzle.DB;
using Dazzle.PNAgent;
using Xunit;

// Both caches and Config are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dazzle.PNAgent.Tests {
  /// <summary>
  /// Tests of RawImageCache and ImageFileCache over a fresh temporary directory each
  /// </summary>
  public class CacheTests : IDisposable {

    private readonly string root = Path.Combine(Path.GetTempPath(), "pna-" + Guid.NewGuid().ToString("N"));
    private readonly string rawDir;
    private readonly string imageDir;

    public CacheTests() {
      rawDir = Path.Combine(root, "raw");
      imageDir = Path.Combine(root, "images");
      // Only the root is created here. ImageCacheWithoutDirectoryStaysEmpty depends on raw and
      // images not existing until a cache creates them.
      Directory.CreateDirectory(root);
      Config.RawCacheDir = rawDir;
      Config.ImageCacheDir = imageDir;
      // The caches are static and outlive a test instance, so state left by the previous test must
      // be cleared here.
      Restart(typeof(RawImageCache));
      Restart(typeof(ImageFileCache));
    }

    public void Dispose() {
      Directory.Delete(root, true);
    }

    /// <summary>
    /// Drops what a cache holds in memory, as a new process would start
    /// </summary>
    private static void Restart(Type cacheClass) {
      // The field is static, so the target object is null. GetField returns null if there is no
      // private static field named cache, and the call then throws NullReferenceException.
      cacheClass.GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void TextCacheReturnsWhatWasPutAndMissesOtherKeys() {
      string key = RawImageCache.GetKey("some text");
      RawImageCache.Put(key, "some text");

      string data;
      Assert.True(RawImageCache.Get(key, out data));
      Assert.Equal("some text", data);
      Assert.Equal("some text", RawImageCache.Get(key));

      // A miss gives false and a null out value, and the one-argument Get returns null.
      Assert.False(RawImageCache.Get(RawImageCache.GetKey("other"), out data));
      Assert.Null(data);
      Assert.Null(RawImageCache.Get(RawImageCache.GetKey("other")));
    }

    [Fact]
    public void ImageCacheSavesPngInsideItsDirectory() {
      string key = ImageFileCache.GetKey("picture");
      string path = ImageFileCache.Put(key, new Bitmap(3, 2));

      Assert.Equal(Path.Combine(imageDir, key + ".png"), path);
      // Image.FromFile keeps the file locked until the image is disposed, and Dispose could not
      // delete the directory while that lock is held.
      using (Image image = Image.FromFile(path)) {
        Assert.Equal(new Size(3, 2), image.Size);
      }
      Assert.Equal(path, ImageFileCache.Get(key));

      // A null bitmap still produces a file, here a 1×1 image.
      string blank = ImageFileCache.Put(ImageFileCache.GetKey("none"), null);
      using (Image image = Image.FromFile(blank)) {
        Assert.Equal(new Size(1, 1), image.Size);
      }
    }

    [Fact]
    public void KeysAreStableFileNamesSharedByBothCaches() {
      string key = RawImageCache.GetKey("hello");

      // SHA-256 of "hello", so the key outlives the process.
      Assert.Equal("2cf24dba5fb0a30e26e8", key);
      Assert.Equal(key, ImageFileCache.GetKey("hello"));
      Assert.NotEqual(key, RawImageCache.GetKey("hello!"));
    }

    [Fact]
    public void CachesReloadFromDiskAfterRestart() {
      string key = RawImageCache.GetKey("kept");
      // The non-ASCII characters check that the text survives the trip through the .raw file
      // unchanged.
      RawImageCache.Put(key, "kept: café ☕");
      Restart(typeof(RawImageCache));

      Assert.True(File.Exists(Path.Combine(rawDir, key + ".raw")));
      Assert.Equal("kept: café ☕", RawImageCache.Get(key));

      Directory.CreateDirectory(imageDir);
      string png = Path.Combine(imageDir, "new.png");
      string bmp = Path.Combine(imageDir, "old.bmp");
      File.WriteAllText(png, "");
      File.WriteAllText(bmp, "");
      Restart(typeof(ImageFileCache));

      // The files are empty and their names are not hashes. Reloading still finds new.png under
      // "new" and old.bmp under "old", so entries are found by file name without extension,
      // whatever the extension is.
      Assert.Equal(png, ImageFileCache.Get("new"));
      Assert.Equal(bmp, ImageFileCache.Get("old"));
    }

    [Fact]
    public void ImageCacheWithoutDirectoryStaysEmpty() {
      Config.ImageCacheDir = null;

      string path;
      // With no directory set, Get misses and nothing is created under root.
      Assert.False(ImageFileCache.Get("any", out path));
      Assert.Empty(Directory.GetFileSystemEntries(root));
    }

    [Fact]
    public void FlushDeletesFilesAndEntriesOfEachCache() {
      string key = RawImageCache.GetKey("gone");
      RawImageCache.Put(key, "gone");
      ImageFileCache.Put(key, new Bitmap(1, 1));

      RawImageCache.Flush();
      ImageFileCache.Flush();

      Assert.Empty(Directory.GetFiles(rawDir));
      Assert.Empty(Directory.GetFiles(imageDir));
      Assert.Null(RawImageCache.Get(key));
      Assert.Null(ImageFileCache.Get(key));
    }

    [Fact]
    public void FailedTextWriteIsTracedAndStillServedFromMemory() {
      string key = RawImageCache.GetKey("lost");
      // Directory.Delete throws if rawDir is missing, so this Get must be the step that creates
      // it.
      RawImageCache.Get(key);
      Directory.Delete(rawDir);
      StringWriter log = new StringWriter();
      TextWriterTraceListener listener = new TextWriterTraceListener(log);
      Trace.Listeners.Add(listener);
      try {
        RawImageCache.Put(key, "lost");
      } finally {
        // Removing the listener in finally keeps it from capturing trace output from later tests.
        Trace.Listeners.Remove(listener);
      }
      listener.Flush();

      // The write to disk failed, yet the value is still returned, so the in-memory entry was
      // kept.
      Assert.Equal("lost", RawImageCache.Get(key));
      Assert.Contains("Error", log.ToString());
      Assert.Contains("Failed to write txt to cache", log.ToString());
    }
  }
}
