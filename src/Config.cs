namespace Dazzle.DB {
  /// <summary>
  /// Settings that the program using the library sets before it uses the caches
  /// </summary>
  public static class Config {

    /// <summary>
    /// Directory of ImageFileCache; while null that cache stays empty
    /// </summary>
    public static string ImageCacheDir { get; set; }

    /// <summary>
    /// Directory of RawImageCache
    /// </summary>
    public static string RawCacheDir { get; set; }
  }
}
