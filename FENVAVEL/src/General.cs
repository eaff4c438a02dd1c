using System;
using System.Globalization;

namespace FENVAVEL
{
  /// <summary>
  /// General static methods.
  /// </summary>
  public sealed class General
  {
    private General() {}

    /// <summary>
    /// Format a string.
    /// </summary>
    /// <param name="formatText">Format text.</param>
    /// <param name="data">Data.</param>
    /// <returns></returns>
    [System.Diagnostics.DebuggerStepThrough]
    static public string Format(string formatText, params object[] data)
    {
      string result = string.Empty;

      try
      {
        result = string.Format(CultureInfo.InvariantCulture, formatText, data);
      }
      catch(System.FormatException ex)
      {
        Global.GetDiag().Exception(ex);
      }

      return result;
    }
  }

  /// <summary>
  /// String extensions.
  /// </summary>
  public static class StringExtensions
  {
    /// <summary>
    /// Format a string, as General.Format does.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public static string Format(this string formatText, params object[] data)
    {
      return General.Format(formatText, data);
    }
  }
}
