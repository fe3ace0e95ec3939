/*
 * Reads a list of workspaces from a text file and creates, deletes, copies and checks files and
 * directories. GetActiveWorkspaces reads the file line by line, splits each non-blank line on
 * double quotes and keeps only lines whose sixth field reads ACTIVE. The directory helpers rethrow
 * failures as plain Exceptions with a message. FileDelete and CopyOne swallow failures, and Copy
 * shows them in a message box. Dispose only sets a flag, since the class holds no other state.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using JalbeRa.Structures;
using System.IO.Compression;

#endregion

namespace JalbeRa.AppCode
{
    class ManageFiles : IDisposable
    {
        private bool disposed = false;

        #region .:: Controls IO Protheus::.

        public List<WorkSpaces> GetActiveWorkspaces(string pFileWorkSpaces)
        {
            int x = 0;
            string line = string.Empty;
            List<WorkSpaces> defineWorkSpaces = new List<WorkSpaces>();
            
            try
            {

                using (StreamReader sr = new StreamReader(pFileWorkSpaces))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.Trim().Length > 0)
                        {
                            // For a line such as A"B"C"D"E"ACTIVE the split gives six parts and
                            // text[5] is "ACTIVE"; the fifth part, text[4], is not stored. A
                            // non-blank line with fewer than six parts throws
                            // IndexOutOfRangeException, which the catch below rewraps.
                            string[] text = line.Split('"');

                            if (text[5].Trim().ToUpper() == "ACTIVE")
                            {
                                defineWorkSpaces.Add(new WorkSpaces() { Index = x, Type = text[0], Name = text[1], Alias = text[2], State = text[3] });
                                // x counts only kept lines, so Index is the entry's position in
                                // the returned list, not its line number in the file.
                                x++;
                            }
                                
                                
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message of the underlying error is carried over, so a missing file and
                // a malformed line both reach the caller as the same Exception type.
                throw new Exception("Error Getting the active WS " + ex.Message);
            }            

            return defineWorkSpaces;
        }

        #endregion

        #region .:: Directory and Files ::.

        public void CreateDirectory(string pPath)
        {
            try
            {
                if (!Directory.Exists(pPath))
                {
                    Directory.CreateDirectory(pPath);
                }
            }
            catch (Exception ex)
            {
                // Here the whole exception is appended, so the message includes its type and stack
                // trace, not just its message text.
                throw new Exception("Exception creating directory " + ex);
            }            

        }

        public void ChangeAttributeNormal(string pPath)
        {            
            DirectoryInfo di = new DirectoryInfo(pPath);
            // Setting Normal clears read-only and hidden flags on the root and on every nested
            // entry. There is no try, so a missing path throws straight to the caller.
            di.Attributes = FileAttributes.Normal;

            foreach (FileSystemInfo fsi in di.GetFileSystemInfos("*", SearchOption.AllDirectories))
            {
                fsi.Attributes = FileAttributes.Normal;
            }
        }

        public void DeleteDirectory(string pPath)
        {
            try
            {
                if (Directory.Exists(pPath))
                {
                    // The recursive flag removes all contents, and a missing path is a no-op.
                    Directory.Delete(pPath, true);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception on deliting directory " + ex.Message);
            }
        }


        public bool FileExist(string pFile)
        {
            bool bRetorno = false;

            if (File.Exists(pFile))
            {
                bRetorno = true;
            }
           
            return bRetorno;
        }

        public void FileDelete(string pFile)
        {
            try
            {                
                // File.Delete does not throw for a missing file, and any other failure is ignored
                // here.
                File.Delete(pFile);
            }
            catch (Exception)
            {
            }
        }

        public void Copy(string sourceDirectory, string targetDirectory)
        {            

            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            try
            {
                // The target root must already exist, because files are copied directly into
                // target.FullName. Only subdirectories are created along the way.
                CopyAll(diSource, diTarget);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.ToString(), "Fails the copy function",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        public void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                 //Copy each file into the new directory.
                 foreach (FileInfo fi in source.GetFiles())
                 {
                     // Overwrite is on, so existing files are replaced, while files found only in
                     // the target are left in place.
                     fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                 }

                 // Copy each subdirectory using recursion.
                 foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                 {
                     DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                     CopyAll(diSourceSubDir, nextTargetSubDir);
                 }

            }
            catch
            {
                // A file that can't be copied stops the copy, and Copy shows the error.
                throw;
            }            
        }

        public void CopyOne(string sourcePath, string targetPath)
        {
            try
            {
                // Overwrite is off, so an existing target file raises an error that is ignored,
                // and the old file stays.
                File.Copy(sourcePath, targetPath);
            }
            catch 
            {                
            }
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Later calls return at once, so Dispose can be called repeatedly.
            if (disposed)
                return;
                        
            disposed = true;
        }

        #endregion
       
    }
}
