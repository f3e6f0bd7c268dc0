using System;
using System.Diagnostics;

namespace Dazzle.DB {
  /// <summary>
  /// Reports errors through System.Diagnostics.Trace under a category name
  /// </summary>
  public class Tracer {

    /// <summary>
    /// Tracer of the PNAgent library
    /// </summary>
    public static readonly Tracer PNA = new Tracer("PNA");

    private readonly string category;

    private Tracer(string category) {
      this.category = category;
    }

    /// <summary>
    /// Reports an error with the exception that caused it
    /// </summary>
    public void Error(Exception e, string message) {
      Trace.TraceError("{0}: {1}: {2}", category, message, e);
    }

    /// <summary>
    /// Reports an error that is expected now and then, as a warning
    /// </summary>
    public void UninterestingError(Exception e, string message) {
      Trace.TraceWarning("{0}: {1}: {2}", category, message, e);
    }
  }
}
