using System;
using System.IO;

namespace CommonLib
{
    /// <summary>
    /// Providers properties that allows an easy access to some special
    /// folders.
    /// Directory paths end with Path separator character.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// Returns directory containing exe file.
        /// </summary>
        public static String GetApplicationDir()
        {
            String tmp = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);

            // in installable .application version of this program,
            // application's directory is outputted in form of file://path,
            // we need to remove file:// part
            int idx = tmp.IndexOf(@"file:\");
            // Substring(6) removes the six characters of "file:\".
            if (idx == 0)
                return tmp.Substring(6);
            else
                return tmp;
        }

    }
}
