using System;
using System.Collections.Generic;
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Lists the files of a folder and of all its subfolders, as Directory.GetFiles does with
    /// SearchOption.AllDirectories, but passes over the folders that may not be read.
    /// </summary>
    public static class DirectoryHelper
    {
        public static string[] GetFiles(string folder)
        {
            List<string> files = new List<string>();
            try
            {
                files.AddRange(Directory.GetFiles(folder));
                foreach (string subfolder in Directory.GetDirectories(folder))
                    files.AddRange(GetFiles(subfolder));
            }
            catch (UnauthorizedAccessException)
            {
            }
            return files.ToArray();
        }
    }
}
