using System;
using System.IO;
using System.Reflection;

namespace NorleRio
{
    /// <summary>
    /// The service's log: each Flush appends one time-stamped line to the file.
    /// </summary>
    public class MessLog
    {
        private readonly object sync = new object();
        private readonly string fileName;
        private readonly bool timeStamp;

        /// <summary>
        /// A relative file name is taken from the program's folder. Without append the file starts
        /// empty; with createFolder its folder is made when missing.
        /// </summary>
        public MessLog(string fileName, bool timeStamp, bool append, bool createFolder)
        {
            this.fileName = Path.Combine(ApplicationPath(), fileName.Replace('\\', Path.DirectorySeparatorChar));
            this.timeStamp = timeStamp;
            if (createFolder)
                Directory.CreateDirectory(Path.GetDirectoryName(this.fileName));
            if (!append)
                File.WriteAllText(this.fileName, string.Empty);
        }

        public void Flush(string message)
        {
            string line = timeStamp ? string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message) : message;
            lock (sync)
            {
                File.AppendAllText(fileName, line + Environment.NewLine);
            }
        }

        public void Flush(string format, params object[] args)
        {
            Flush(string.Format(format, args));
        }

        /// <summary>
        /// The folder of the running program, ending in a separator.
        /// </summary>
        public static string ApplicationPath()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }
    }
}
