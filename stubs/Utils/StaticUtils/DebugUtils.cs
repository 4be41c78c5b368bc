// Stand-in for the editor's utility library: assertions that log and let the program go on.
using Elravo.Utils.Manifests;

namespace Elravo.Utils.StaticUtils
{
    public static class DebugUtils
    {
        public static void Fail(string aFormat, params object[] aArgs)
        {
            ApplicationManifest.GetLogger().Debug("Assertion failed: " + aFormat, aArgs);
        }

        /// <summary>
        /// Logs the message when the condition is false, and returns the condition.
        /// </summary>
        public static bool Verify(bool aCondition, string aFormat, params object[] aArgs)
        {
            if (!aCondition)
            {
                Fail(aFormat, aArgs);
            }

            return aCondition;
        }
    }
}
