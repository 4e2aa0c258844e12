/*
 * Maps a folder and file name to a path under a "db" subdirectory of the directory passed to
 * Initialize, and reads, writes, deletes or checks files there. Files move either as raw byte
 * arrays or through an IStorageObject's FromStream and ToStream methods. Every method returns an
 * IError: the shared m_success instance when it succeeds, or a FileSystemError holding an error
 * code or the text of a caught exception. Initialize sets m_directory, which every file method
 * uses to build its path, so Initialize must run before those methods.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// Default file system.
	/// </summary>
	public class FileSystem : Profile.IStorageComponent, Profile.IGenericComponent
	{
        /// <summary>
        /// Initialization flag.
        /// </summary>
        private bool m_initialized;

        /// <summary>
        /// File System unique identifier.
        /// </summary>
        private Guid m_guid;

        /// <summary>
        /// Assembly containing this component.
        /// </summary>
        private Assembly m_assembly;

        /// <summary>
        /// Directory where data is stored.
        /// </summary>
        private string m_directory;

        /// <summary>
        /// Success error handle.
        /// </summary>
        private IError m_success;

        /// <summary>
        /// Initializes the object.
        /// </summary>
        public FileSystem()
        {
            // The flag starts false, so the first Initialize call proceeds. A second call before
            // Terminate returns AlreadyInitialized.
            m_initialized = false;
            // Every instance reports this same fixed identifier through Guid.
            m_guid = new Guid("{1C8B969F-B8A2-4ca4-9060-B65A4230E286}");
            m_assembly = Assembly.GetExecutingAssembly();
            // One success object is created here and returned by every successful call on this
            // instance.
            m_success = new Success();
        }

        /// <see cref="Profile.IGenericComponent.Guid"/>
        /// <see cref="Profile.IGenericComponent"/> for documentation.
        public Guid Guid
        {
            get
            {
                return m_guid;
            }
        }

        /// <see cref="Profile.IGenericComponent.Assembly"/>
        /// <see cref="Profile.IGenericComponent"/> for documentation.
        public Assembly Assembly
        {
            get
            {
                return m_assembly;
            }
        }

        /// <see cref="Object.ToString()"/>
        /// <see cref="Profile.IGenericComponent"/> for documentation.
        public override string ToString()
        {
            return "Default File System";
        }

        /// <see cref="Profile.IStorageComponent.Initialize"/>
        /// <see cref="Profile.IStorageComponent"/> for documentation.
        public IError Initialize(string directory)
        {
            // Stops a second initialization from replacing m_directory while the component is in
            // use.
            if (m_initialized)
            {
                return new FileSystemError(FileSystemError.AlreadyInitialized);
            }

            try
            {
                // The path ends with a separator so later methods can append a folder or file name
                // directly. For example, "C:\data" becomes "C:\data\db\" on Windows.
                m_directory = directory + Path.DirectorySeparatorChar + "db" + Path.DirectorySeparatorChar;

                // CreateDirectory also creates any missing parent directories of the path.
                if (!Directory.Exists(m_directory))
                {
                    Directory.CreateDirectory(m_directory);
                }
            }
            catch (Exception ex)
            {
                // When creating the directory fails, the exception text is returned as
                // ExceptionError. The flag stays false, so Initialize can be called again.
                return new FileSystemError(ex.ToString());
            }

            m_initialized = true;
            return m_success;
        }

        /// <see cref="Profile.IStorageComponent.Terminate" />
        /// <see cref="Profile.IStorageComponent"/> for documentation.
        public IError Terminate()
        {
            if (!m_initialized)
            {
                return new FileSystemError(FileSystemError.NotYetInitialized);
            }
            
            // Only the flag is cleared and m_directory keeps its value, so a later Initialize call
            // can set a new directory.
            m_initialized = false;
            return m_success;
        }

        /// <see cref="Profile.IStorageComponent.LoadFile"/>
        /// <see cref="Profile.IStorageComponent"/> for documentation.
        public IError LoadFile(string folder, string file, out byte[] data)
        {
            // The out value must be assigned on every path, so data stays null whenever an error
            // is returned.
            data = null;

            try
            {
                // An empty name is rejected with InvalidParameter. A null file or folder throws a
                // NullReferenceException here, which the catch below returns as ExceptionError.
                if (file.Length == 0)
                {
                    return new FileSystemError(FileSystemError.InvalidParameter);
                }

                string filename;

                // With folder "users" and file "a.bin", the path is m_directory + "users" +
                // separator + "a.bin". An empty folder puts the file directly in the db directory.
                if (folder.Length > 0)
                {
                    filename = m_directory + folder + Path.DirectorySeparatorChar + file;
                }
                else
                {
                    filename = m_directory + file;
                }

                // A missing file is reported as FileNotFound instead of surfacing as an exception
                // from the read.
                if (!File.Exists(filename))
                {
                    return new FileSystemError(FileSystemError.FileNotFound);
                }

                // The whole file is read into one array, so memory use grows with the file size.
                data = File.ReadAllBytes(filename);   
            }
            catch (Exception ex)
            {
                return new FileSystemError(ex.ToString());
            }

            return m_success;
        }

        /// <see cref="Profile.IStorageComponent.LoadObject"/>
        /// <see cref="Profile.IStorageComponent"/> for documentation.
        public IError LoadObject(string folder, string file, IStorageObject obj)
        {
            try
            {
                if (file.Length == 0)
                {
                    return new FileSystemError(FileSystemError.InvalidParameter);
                }

                string filename;

                if (folder.Length > 0)
                {
                    filename = m_directory + folder + Path.DirectorySeparatorChar + file;
                }
                else
                {
                    filename = m_directory + file;
                }

                if (!File.Exists(filename))
                {
                    return new FileSystemError(FileSystemError.FileNotFound);
                }

                // FileMode.Open requires an existing file. The using block closes the stream on
                // every exit, including the early FileNotLoaded return.
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    // The object reads itself from the stream and reports failure by returning
                    // false, which becomes FileNotLoaded.
                    if (!obj.FromStream(fs))
                    {
                        return new FileSystemError(FileSystemError.FileNotLoaded);
                    }
                }
            }
            catch (Exception ex)
            {
                return new FileSystemError(ex.ToString());
            }

            return m_success;
        }

        /// <see cref="Profile.IStorageComponent.SaveFile" />
        /// <see cref="Profile.IStorageComponent"/> for documentation.
        public IError SaveFile(string folder, string file, byte[] data)
        {
            try
            {
                if (file.Length == 0)
                {
                    return new FileSystemError(FileSystemError.InvalidParameter);
                }

                string filename;

                if (folder.Length > 0)
                {
                    // Unlike the load methods, saving creates the subfolder when it is missing, so
                    // a first save into a new folder succeeds.
                    filename = m_directory + folder;

                    if (!Directory.Exists(filename))
                    {
                        Directory.CreateDirectory(filename);
                    }

                    filename = filename + Path.DirectorySeparatorChar + file;
                }
                else
                {
                    filename = m_directory + file;
                }

                // WriteAllBytes creates the file or overwrites an existing one completely.
                File.WriteAllBytes(filename, data);
            }
            catch (Exception ex)
            {
                return new FileSystemError(ex.ToString());
            }

            return m_success;
        }

        /// <see cref="Profile.IStorageComponent.SaveObject" />
        /// <see cref="Profile.IStorageComponent"/> for documentation.
        public IError SaveObject(string folder, string file, IStorageObject obj)
        {
            try
            {
                if (file.Length == 0)
                {
                    return new FileSystemError(FileSystemError.InvalidParameter);
                }

                string filename;

                if (folder.Length > 0)
                {
                    // Uses the same folder creation as SaveFile, so both save paths accept folders
                    // that do not exist yet.
                    filename = m_directory + folder;

                    if (!Directory.Exists(filename))
                    {
                        Directory.CreateDirectory(filename);
                    }

                    filename = filename + Path.DirectorySeparatorChar + file;
                }
                else
                {
                    filename = m_directory + file;
                }

                // FileMode.Create truncates an existing file before ToStream writes to it.
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    // A false result from ToStream becomes FileNotSaved. The file still exists
                    // with whatever was written before the failure.
                    if (!obj.ToStream(fs))
                    {
                        return new FileSystemError(FileSystemError.FileNotSaved);
                    }
                }
            }
            catch (Exception ex)
            {
                return new FileSystemError(ex.ToString());
            }

            return m_success;
        }

        /// <see cref="Profile.IStorageComponent.DeleteFile" />
        /// <see cref="Profile.IStorageComponent"/> for documentation.
        public IError DeleteFile(string folder, string file)
        {
            try
            {
                if (file.Length == 0)
                {
                    return new FileSystemError(FileSystemError.InvalidParameter);
                }

                string filename;

                if (folder.Length > 0)
                {
                    filename = m_directory + folder + Path.DirectorySeparatorChar + file;
                }
                else
                {
                    filename = m_directory + file;
                }

                // Deleting a missing file is reported as FileNotFound, not treated as success.
                if (!File.Exists(filename))
                {
                    return new FileSystemError(FileSystemError.FileNotFound);
                }
                else
                {
                    File.Delete(filename);
                }
            }
            catch (Exception ex)
            {
                return new FileSystemError(ex.ToString());
            }

            return m_success;
        }

        /// <see cref="Profile.IStorageComponent.ExistsFile" />
        /// <see cref="Profile.IStorageComponent"/> for documentation.
        public IError ExistsFile(string folder, string file, out bool exists)
        {
            // exists becomes true only when the file is found. A missing file still returns
            // success, and only an empty name or an exception produces an error.
            exists = false;

            try
            {
                if (file.Length == 0)
                {
                    return new FileSystemError(FileSystemError.InvalidParameter);
                }

                string filename;

                if (folder.Length > 0)
                {
                    filename = m_directory + folder + Path.DirectorySeparatorChar + file;
                }
                else
                {
                    filename = m_directory + file;
                }

                // File.Exists returns false for a directory with this name, so only regular files
                // count.
                if (File.Exists(filename))
                {
                    exists = true;
                }
            }
            catch (Exception ex)
            {
                return new FileSystemError(ex.ToString());
            }

            return m_success;
        }

        /// <see cref="Profile.IStorageComponent.GetMenuItems" />
        /// <see cref="Profile.IStorageComponent"/> for documentation.
        public IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists)
        {
            // Adds no entries, so every list passed in is left unchanged.
            return m_success;
        }
	}
}
