/*
 * Copies the files directly inside Source into DestinationFolder. It then copies the files
 * directly inside each immediate subdirectory of Source into a same-named folder under
 * DestinationFolder, so only one level of subdirectories is copied. Execute walks the
 * subdirectories and applies the directory exclusions, CopyFolder creates each target folder and
 * filters files by extension, and Copy decides per file whether to write based on Override. Both
 * exclusion lists are semicolon-separated strings held in fields and split again on every use.
 */
namespace MsBuild.General
{
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;
    using System;
    using System.IO;

    public class BatchCopy : Task
    {
        private string source = string.Empty;
        private string destinationFolder = string.Empty;
        /// <summary>
        /// Semicolon-separated extensions including the leading dot, for example ".pdb;.xml"; they
        /// are compared case-sensitively with FileInfo.Extension, so a file ending in ".PDB" is
        /// still copied.
        /// </summary>
        private string extensionToExclude = string.Empty;
        /// <summary>
        /// When false, files already present at the destination are skipped without an error; when
        /// true they are overwritten.
        /// </summary>
        private bool _override = false;
        /// <summary>
        /// Semicolon-separated subdirectory names or full paths; a subdirectory is skipped when its
        /// name equals an entry, ignoring case, or when its full path occurs in the entries joined
        /// by spaces.
        /// </summary>
        private string directoriesToExclude = string.Empty;

        public bool Override
        {
            get
            {
                return _override;
            }
            set
            {
                _override = value;
            }
        }

        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
            }
        }

        public string DestinationFolder
        {
            get
            {
                return destinationFolder;
            }
            set
            {
                destinationFolder = value;
            }
        }

        public string ExtensionToExclude
        {
            get
            {
                return extensionToExclude;
            }
            set
            {
                extensionToExclude = value;
            }
        }

        public string DirectoriesToExclude
        {
            get
            {
                return directoriesToExclude;
            }
            set
            {
                directoriesToExclude = value;
            }
        }

        #region overrides
        /// <summary>
        /// Any exception, such as a missing Source folder, is logged as a build error and makes the
        /// task return false; files copied before the failure stay in place.
        /// </summary>
        public override bool Execute()
        {
            try
            {
                CopyFolder(source, destinationFolder);
                string[] dirs = Directory.GetDirectories(source);
                foreach (var str in dirs)
                {
                    if (!string.IsNullOrEmpty(directoriesToExclude))
                    {
                        string[] exDirs = directoriesToExclude.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        string dirsStr = string.Join(" ", exDirs);
                        // Full-path test: with Source "C:\s" and DirectoriesToExclude "C:\s\obj",
                        // the subdirectory path "C:\s\obj" occurs inside the joined string, so it
                        // is skipped.
                        if (dirsStr.IndexOf(str, StringComparison.OrdinalIgnoreCase) != -1) continue;
                        // Name test: an entry "obj" skips every subdirectory named obj or OBJ.
                        if (Array.Exists(exDirs, exDir => string.Compare(exDir, Path.GetFileName(str), StringComparison.OrdinalIgnoreCase) == 0)) continue;
                    }
                    string dirName = Path.GetFileName(str);
                    string dirSrc = Path.Combine(source, dirName);
                    string dirDest = Path.Combine(destinationFolder, dirName);
                    // CopyFolder does not recurse, so folders nested inside this subdirectory are
                    // not copied.
                    CopyFolder(dirSrc, dirDest);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.LogErrorFromException(ex);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Creates the destination when needed, then copies each file directly inside path unless
        /// its extension is listed in ExtensionToExclude.
        /// </summary>
        private void CopyFolder(string path, string destination)
        {
            if (!Directory.Exists(destination)) Directory.CreateDirectory(destination);
            string[] files = Directory.GetFiles(path);
            foreach (var file in files)
            {
                FileInfo fInfo = new FileInfo(file);
                if (!string.IsNullOrEmpty(extensionToExclude))
                {
                    bool foundInExList = false;

                    string[] exExt = extensionToExclude.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in exExt)
                    {
                        foundInExList = (string.Compare(item, fInfo.Extension, StringComparison.Ordinal) == 0);
                        // Stopping at the first match keeps foundInExList true; without the break
                        // a later non-matching entry would reset it.
                        if (foundInExList) break;
                    }
                    if (foundInExList) continue;
                }
                string newName = Path.Combine(destination, fInfo.Name);
                this.Log.LogMessage("Copying " + fInfo.FullName + " to " + newName);
                Copy(fInfo.FullName, newName);

            }

        }

        private void Copy(string path, string dest)
        {

            // With Override false an existing target is skipped here, so File.Copy runs only for
            // new targets and never throws for an existing file.
            if (!File.Exists(dest) || _override)
            {
                File.Copy(path, dest, _override);
            }
        }

    }
}
