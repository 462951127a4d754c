namespace LibCommon
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;


    /// <summary>
    /// Forwarding class for PublicApiAnalyzers ReSharper's cannot see it.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        public static System.Drawing.Icon ico_default()
        {
            return Properties.Resources.ico_default;
        }

        public static System.Drawing.Bitmap img_btn_folder()
        {
            return Properties.Resources.img_btn_folder;
        }

        public static System.Drawing.Bitmap img_btn_help()
        {
            return Properties.Resources.img_btn_help;
        }

        public static System.Drawing.Bitmap img_btn_info()
        {
            return Properties.Resources.img_btn_info;
        }

        public static System.Drawing.Bitmap img_taskCanceled()
        {
            return Properties.Resources.img_taskCanceled;
        }

        public static System.Drawing.Bitmap img_taskFailed()
        {
            return Properties.Resources.img_taskFailed;
        }

        public static System.Drawing.Bitmap img_taskPlanned()
        {
            return Properties.Resources.img_taskPlanned;
        }

        public static System.Drawing.Bitmap img_taskSucceeded()
        {
            return Properties.Resources.img_taskSucceeded;
        }
    }
}
