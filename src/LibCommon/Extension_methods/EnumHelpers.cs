using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LibCommon.Extension_methods
{
  /// <summary>
  ///   Utitlities for peforming common ( enum ) tasks
  /// </summary>
  public static class EnumHelpers<T>
  {
    /// <summary>
    ///   get the description attribute (if present) of a linked enum
    /// </summary>
    public static string GetEnumDescription(string value)
    {
      Type type = typeof(T);

      // Linq!
      var enumValue =
        Enum.GetNames(type)
          .Where(f => f.Equals(value, StringComparison.CurrentCultureIgnoreCase))
          .Select(d => d)
          .FirstOrDefault();

      if (enumValue == null)
      {
        return string.Empty;
      }

      var field = type.GetField(enumValue);
      var descAttribute = field.GetCustomAttributes(typeof(DescriptionAttribute), false);

      return descAttribute.Length > 0 ? ((DescriptionAttribute)descAttribute[0]).Description : enumValue;
    }
  }

  /// <summary>
  ///   Utitlities for peforming common ( enum ) tasks
  /// </summary>
  public static class EnumHelpers
  {
    /// <summary>
    ///   Get a list of all values available for an enum
    /// </summary>
    /// <typeparam name="T">
    ///   enum type to get values for
    /// </typeparam>
    /// <returns>
    ///   list of enum values
    /// </returns>
    public static IEnumerable<T> GetValues<T>()
    {
      return Enum.GetValues(typeof(T)).Cast<T>();
    }

    /// <summary>
    ///   Get a list of all member names available for an enum
    /// </summary>
    /// <typeparam name="T">
    ///   enum type to get member names for
    /// </typeparam>
    /// <returns>
    ///   list of member names
    /// </returns>
    public static IEnumerable<string> GetNames<T>()
    {
      return Enum.GetNames(typeof(T));
    }
  }
}
