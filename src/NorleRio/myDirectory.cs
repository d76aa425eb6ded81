/*
 * Wraps Directory calls so that each failure is swallowed and a default comes back instead: false,
 * an empty array or null. MakeWriteableDir builds on the rest. For a missing folder it builds a
 * new ACL with an Administrators full-control rule, adds the IIS_WPG Modify rule through the
 * private addASPNet, and creates the folder with it. For an existing folder it adds that rule to
 * the folder's current ACL. Callers see failure only through those defaults.
 */
using System.IO;
using System.Security.AccessControl;

namespace NorleRio
{
    public static class myDirectory
    {
        // Determines whether the given path refers to an existing directory on disk.
        public static bool Exists(string DirectoryName)
        {
            var result = false;
            try
            {
                result = Directory.Exists(DirectoryName);
            }
            catch { }
            return result;
        }

        // Delete a directory
        public static void Delete(string DirectoryName)
        {
            try
            {
                // Directory.Delete without the recursive flag removes only empty folders; a
                // non-empty one throws, the catch swallows it, and the folder stays.
                Directory.Delete(DirectoryName);
            }
            catch { }
        }

        // GetFiles
        public static string[] GetFiles(string path)
        {
            // An empty array rather than null is returned on failure, so callers can loop over the
            // result without a null check.
            var rv = new string[0];
            try {
                rv = Directory.GetFiles(path);            
            } catch { }
            return rv;
        }

        // GetFiles
        public static string[] GetFiles(string path, string searchPattern)
        {
            string[] rv = new string[0];
            try
            {
                rv = Directory.GetFiles(path, searchPattern);
            }
            catch { }
            return rv;
        }

        // Create a new directory.
        public static DirectoryInfo Create(string DirectoryName) 
        {
            // Stays null when creation throws; callers must test for null.
            DirectoryInfo rv = null;
            try {
                rv = Directory.CreateDirectory(DirectoryName); 
            }
            catch { }
            return rv;
        }

        // Create a new directory with directory security.
        public static DirectoryInfo Create(string DirectoryName, DirectorySecurity di) 
        {
            DirectoryInfo rv = null;
            try {
                rv = Directory.CreateDirectory(DirectoryName, di); 
            } 
            catch { }
            return rv;
        }
        public static DirectoryInfo CreateDirectory(string DirectoryName, DirectorySecurity di) 
        {
            return myDirectory.Create(DirectoryName, di);
        }
        public static DirectoryInfo CreateDirectory(string DirectoryName) 
        {
            return myDirectory.Create(DirectoryName);
        }

        // Add Access Control to the given directory
        private static DirectorySecurity addASPNet(DirectorySecurity ds)
        {
            // Modify rights
            FileSystemRights rights = FileSystemRights.Modify;
            try {
                // Grants Modify to IIS_WPG, inherited by subfolders and files; if adding fails, ds
                // comes back unchanged.
                ds.AddAccessRule(new FileSystemAccessRule("IIS_WPG", rights,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
            } catch { }
            return ds;
        }
        /// <summary>
        /// GetAccessControl runs outside any try, so its exception reaches the caller;
        /// MakeWriteableDir's outer catch turns that into a null result.
        /// </summary>
        public static void addASPNet(string DirectoryName)
        {
            //----------------------------------------------------
            // Set security access for ASP.NET aka "NETWORK SERVICE" to modify the Directory
            //----------------------------------------------------
            DirectorySecurity ds = Directory.GetAccessControl(DirectoryName);
            ds = addASPNet(ds);
            try {
                // Writes the whole amended ACL back to the folder.
                Directory.SetAccessControl(DirectoryName, ds);
            } catch { }
        }

        // Create a new directory with directory security.
        public static DirectoryInfo MakeWriteableDir(string DirectoryName)
        {
            DirectoryInfo rv = null;
            try {
                if (!myDirectory.Exists(DirectoryName))
                {
                    // Starts from an empty DirectorySecurity, so the rules added below are the
                    // explicit entries the new folder is created with.
                    DirectorySecurity ds = new DirectorySecurity();
                    try {
                        ds.AddAccessRule(new FileSystemAccessRule("Administrators", FileSystemRights.FullControl,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None, AccessControlType.Allow));
                    } catch { }
                    ds = myDirectory.addASPNet(ds);
                    // Returns null if creation fails, through Create's catch.
                    rv = myDirectory.CreateDirectory(DirectoryName, ds);
                }
                else
                {
                    myDirectory.addASPNet(DirectoryName);
                    // Returned even when SetAccessControl failed, since addASPNet swallows that
                    // error.
                    rv = new DirectoryInfo(DirectoryName);
                }
            }
            catch { }
            return rv;
        }

    }
}
