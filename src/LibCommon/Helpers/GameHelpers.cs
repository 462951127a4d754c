/*
 * Names the games whose data the tools handle. The string extension IsGameDirectory lives in
 * StringExtensionMethods, since an extension method needs a static class.
 */
namespace LibCommon.Helpers
{
    public class GameHelpers
    {
        public enum Game
        {
            Arma3
        }
    }
}
