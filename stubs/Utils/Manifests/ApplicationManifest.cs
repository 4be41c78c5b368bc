// Stand-in for the editor's utility library: the running application's logger, texts and fatal exit.
using System;
using System.Diagnostics;

namespace Elravo.Utils.Manifests
{
    public class ApplicationManifest
    {
        private static readonly ApplicationManifest sInstance = new ApplicationManifest();
        private static readonly ILogger sLogger = new TraceLogger();

        public static ApplicationManifest Instance { get { return sInstance; } }
        public TextRepository TextRepository { get; private set; }

        private ApplicationManifest()
        {
            TextRepository = new TextRepository();
        }

        public static ILogger GetLogger()
        {
            return sLogger;
        }

        /// <summary>
        /// Throws instead of ending the process.
        /// </summary>
        public void FatalExit(string aFormat, params object[] aArgs)
        {
            throw new InvalidOperationException(string.Format(aFormat, aArgs));
        }

        private class TraceLogger : ILogger
        {
            public void Debug(string aFormat, params object[] aArgs)
            {
                Trace.WriteLine(aArgs.Length == 0 ? aFormat : string.Format(aFormat, aArgs));
            }
        }
    }
}
