using System;
using System.Drawing;
using System.IO;
using Dazzle.DB;
using Dazzle.PNAgent;

namespace Dazzle.PNAgent.Example {
  /// <summary>
  /// Example: caches each text and a blank image under the text's key, or shows what a run before cached
  /// </summary>
  public static class Program {

    /// <summary>
    /// Runs the example on CACHE_DIR and the TEXTs given
    /// </summary>
    public static int Main(string[] args) {
      if (args.Length == 0) {
        Console.WriteLine("usage: Example.exe CACHE_DIR TEXT...");
        return 1;
      }
      Config.RawCacheDir = Path.Combine(args[0], "raw");
      Config.ImageCacheDir = Path.Combine(args[0], "images");

      for (int i = 1; i < args.Length; i++) {
        string key = RawImageCache.GetKey(args[i]);
        string data;
        if (RawImageCache.Get(key, out data)) {
          Console.WriteLine("{0} cached: {1} {2}", key, data, ImageFileCache.Get(key));
        } else {
          RawImageCache.Put(key, args[i]);
          Console.WriteLine("{0} stored: {1}", key, ImageFileCache.Put(key, new Bitmap(16, 16)));
        }
      }
      return 0;
    }
  }
}
