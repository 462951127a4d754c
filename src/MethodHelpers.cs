/*
 * Reports the name and parameters of a calling method by reading the runtime stack trace. Each
 * parameterless overload passes index 2 so the frame read belongs to whoever called it, and
 * NoInlining on every method keeps those frame counts fixed.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

public static class MethodHelpers
{
  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string GetCurrentMethod()
  {
    // Frame 0 is the indexed overload, frame 1 this method, frame 2 its caller.
    return GetCurrentMethod(2);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string GetCurrentMethod(int index)
  {
    try
    {
      var st = new StackTrace();
      var sf = st.GetFrame(index);

      return sf.GetMethod().Name;
    }
    catch
    {
      // Reached when index is past the stack's end, since GetFrame then yields null.
      return "Undefined Stack Frame";
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string GetCurrentParameters()
  {
    return GetCurrentParameters(2);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string GetCurrentParameters(int index)
  {
    try
    {
      var st = new StackTrace();
      var sf = st.GetFrame(index);
  
      var parameters = "";

      foreach (var parameter in sf.GetMethod().GetParameters())
      {
        // Name, type and default value are appended with no separator.
        parameters += parameter.Name;
        parameters += parameter.ParameterType.ToString();
        parameters += parameter.DefaultValue?.ToString();
      }

      return parameters;
    }
    catch
    {
      return "Undefined Parameters";
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string GetCurrentMethodInfo()
  {
    var name = "";
    // Index 2 also lands on this method's caller, because the indexed overloads are called
    // directly.
    name += GetCurrentMethod(2);

    name += "(" + GetCurrentParameters(2) + ")";

    return name;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static string GetParamName(MethodInfo method, int index)
  {
    var name = String.Empty;

    // A null method or an index past the last parameter yields an empty name.
    if (method != null && method.GetParameters().Length > index)
    {
      name = method.GetParameters()[index].Name;
    }

    return name;
  }

}
