/*
 * Reports the name and parameters of a method further up the call stack, for use in log messages.
 * Each helper builds a StackTrace and picks a frame by index, so the index counts the helper's own
 * frame and any wrapper frames. The parameterless overloads pass 2 to skip themselves and reach
 * their caller. NoInlining on every helper stops the JIT from folding these frames away, which
 * would shift the indexes.
 */
namespace LibCommon.Helpers
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    public static class MethodHelpers
    {

        // Provides a friendly name for the calling method by user.
        // https://msdn.microsoft.com/en-us/library/system.reflection.methodbase.getcurrentmethod(v=vs.110).aspx

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod()
        {
            // Frame 0 is GetCurrentMethod(int), frame 1 is this overload and frame 2 is the method
            // that called it.
            return GetCurrentMethod(2);


        }


        // Provides a friendly name for the calling method by index.
        // The index for the calling method is typically two levels higher in the stack
        // than the called method.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod(int index)
        {
            var st = new StackTrace();

            // The index must lie within the current stack depth; a method that calls this overload
            // directly passes 1 to get its own name.
            var sf = st.GetFrame(index);
            return sf.GetMethod().Name;


        }


        // Provides a friendly name for the calling method by index.
        // The index for the calling method is typically two levels higher in the stack
        // than the called method.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentParameters()
        {
            return GetCurrentParameters(2);
        }


        // Provides a friendly name for the calling method by index.
        // The index for the calling method is typically two levels higher in the stack
        // than the called method.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentParameters(int index)
        {
            var st = new StackTrace();

            var sf = st.GetFrame(index);

            string paramStr = "";
            // Each parameter adds its name, type name and default value with no separators, so a
            // string parameter named path with no default adds pathSystem.String.
            foreach (ParameterInfo pi in sf.GetMethod().GetParameters())
            {
                paramStr += pi.Name;
                paramStr += pi.ParameterType.ToString();
                paramStr += pi.DefaultValue?.ToString();

            };

            return paramStr;
        }

        // Provides a friendly name for the calling method by index.
        // The index for the calling method is typically two levels higher in the stack
        // than the called method.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethodInfo()
        {
            string info = "";

            // Passing 2 from here lands on the caller of GetCurrentMethodInfo, because frame 1 is
            // this method; the result reads like Name(params).
            info += GetCurrentMethod(2);

            info += "(" + GetCurrentParameters(2) + ")";

            return info;
        }

        // https://msdn.microsoft.com/en-us/library/e8y8ezc8%28v=vs.110%29.aspx
        /// <summary>
        ///   Returns a string containing the method name and the name and type of the indicated parameter.
        /// </summary>
        /// <param name="method">The method containing the parameter.</param>
        /// <param name="index">Index of the parameter within the specified method.</param>
        /// <returns>An empty string or the method name and the name and type of the indicated parameter.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetParamName(MethodInfo method, int index)
        {
            var paramName = string.Empty;

            // Returns only the parameter's own name, and an empty string when method is null or
            // index is at or past the parameter count.
            if (method != null)
            {
                if (method.GetParameters().Length > index)
                {
                    paramName = method.GetParameters()[index].Name;
                }
            }            

            return paramName;
        }
    }
}
