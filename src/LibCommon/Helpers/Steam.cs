/*
 * Declares a Steam class that has no members.
 */
namespace LibCommon.Helpers
{
    using System.IO;
    using log4net;
    using LibCommon.Extension_methods;

    using Path = System.IO.Path;

    public class Steam
    {

        #region Fields and Properties
        #endregion
    }
}
