using System.IO;

namespace NorleRio
{
    /// <summary>
    /// Every method here catches and discards all exceptions, so failure only shows as a default
    /// result: false, null, or the name that was asked for.
    /// </summary>
    public static class myFile
    {
        // Writes contents of a string to a file
        public static void WriteAllText(string file, string data, System.Text.Encoding enc)
        {
            // A failed write is silently ignored, and the caller gets no signal that the file is
            // missing or incomplete.
            try
            {
                System.IO.File.WriteAllText(file, data, enc);
            }
            catch { }
        }

        // Checks if requested file exists
        public static bool Exists(string Filename)
        {
            return Exists(Filename, false);
        }

        public static bool Exists(string Filename, bool showMsg)
        {
            var exists = false;
            try
            {
                // Gives false for a null, empty or invalid path and for a file the process cannot
                // see, as well as for a file that does not exist.
                exists = System.IO.File.Exists(Filename);
            }
            catch { }
            return exists;
        }

        // Delete selected file
        public static void Delete(string Filename)
        {  // No message box
            Delete(Filename, false);
        }      
        

        public static void Delete(string Filename, bool showMsg)
        {
            try
            {
                // A missing file is not treated as an error, and other failures are swallowed too.
                System.IO.File.Delete(Filename);
            }
            catch { }
        }

        // Move file; an existing destination file is not overwritten
        public static void Move(string fFilename, string tFilename)
        {
            Move(fFilename, tFilename, false, false);
        }

        // Move file; mkUnique = files are named unique, is file name already exists
        public static string Move(string fFilename, string tFilename, bool mkUnique)
        {
            return Move(fFilename, tFilename, mkUnique, false);
        }

        // Move file; parameters: 
        // mkUnique = True, when destination file already exists
        // the destination file gets a unique name
        public static string Move(string fFilename, string tFilename, bool mkUnique, bool overwrite)
        {
            // Each candidate name is built from the original base name, so "a.txt" becomes
            // "a_1.txt", then "a_2.txt", never "a_1_2.txt", in the destination's folder.
            if (mkUnique) {
                // File may already exist, rename file if necessary
                var uniqueCount = 1;
                var filen = Path.GetFileNameWithoutExtension(tFilename);
                while (Exists(tFilename)) 
                    tFilename = Path.Combine(Path.GetDirectoryName(tFilename), filen + "_" + (uniqueCount++) + Path.GetExtension(tFilename));
            }
            try {
                // File.Move throws when the destination exists, so it is removed first. After
                // unique naming the destination is already free.
                if (overwrite) {
                    if (File.Exists(tFilename))
                    {
                        File.Delete(tFilename);
                    }
                }
                // If the move fails, the intended destination name is still returned, so the
                // caller cannot tell it failed.
                File.Move(fFilename, tFilename);
            }
            catch {}
            return tFilename;
        }

        // Copy file
        public static bool Copy(string src, string dest)
        {
            bool success = true;
            try {
                // Overwrites an existing destination. Returns false on any failure.
                System.IO.File.Copy(src, dest, true);
            } catch {
                success = false;
            }
            return success;
        }

        // Backup a file: if file exists make it unique and copy it
        public static string BackUp(string fFilename)
        {
            // When the file does not exist, nothing is copied and the same path comes back.
            // Otherwise the original stays in place and a copy such as "data_1.xml" is returned.
            string tFilename = fFilename;
            try {
                if (Exists(tFilename))
                {
                    // Make File Name Unique
                    int uniqueCount = 1;
                    var filen = Path.GetFileNameWithoutExtension(tFilename);
                    while (Exists(tFilename))
                        tFilename = Path.Combine(Path.GetDirectoryName(tFilename), filen + "_" + (uniqueCount++) + Path.GetExtension(tFilename));
                    // Copy Original File to a New Unique Name
                    System.IO.File.Copy(fFilename, tFilename);
                }
            } catch { }
            return tFilename;
        }
        
       // Creates a file stream to the specified file
        public static System.IO.FileStream Create(string Filename)
        {
            // Returns null on failure. On success the caller owns the open stream and must dispose
            // it.
            System.IO.FileStream rv = null;
            try {
                rv = System.IO.File.Create(Filename);
            } catch { }
            return rv;
        }
    }
}
