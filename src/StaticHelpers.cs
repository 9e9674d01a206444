using System;
using System.Globalization;

namespace BrmlToTopas
{
  /// <summary>
  /// Number helpers for the generic value classes; T is one of the number types listed in
  /// DataEntity's XmlInclude attributes.
  /// </summary>
  public static class StaticHelpers
  {
    public static decimal ToDecimal<T>(T value)
    {
      return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
    }

    public static T FromDecimal<T>(decimal value)
    {
      return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public static NumberFormatInfo GetInvariantNfi()
    {
      return (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
    }

    /// <summary>
    /// Parses with the number type's own TryParse and its default styles, which allow white
    /// space around the number; false, without throwing, for text that is not a T.
    /// </summary>
    public static bool TryParse<T>(string text, bool invariant, out T value)
    {
      IFormatProvider culture = invariant ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
      var tryParse = typeof(T).GetMethod("TryParse", new[] { typeof(string), typeof(IFormatProvider), typeof(T).MakeByRefType() });
      object[] args = { text, culture, null };
      bool success = tryParse != null && (bool)tryParse.Invoke(null, args);
      value = success ? (T)args[2] : default(T);
      return success;
    }
  }
}
