/*
 * Reports the version of the program that was started, not of this library, as a dotted four-part
 * string.
 */
using System.Reflection;

namespace UtilityLib
{
    public static class Misc
    {
        public static string ProductVersion
        {
            get { return Assembly.GetEntryAssembly().GetName().Version.ToString(); }
        }
    }
}
