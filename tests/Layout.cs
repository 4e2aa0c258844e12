/*
 * Finds bin/ as the parent of the test assembly's folder, loads plug-in components from its
 * subfolders, and picks one by display name or by Guid. It also creates unique temporary folders.
 * Parallel test runs are turned off for the whole assembly, so the process-wide current directory
 * that EnterBin sets cannot change under another test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>The built layout: bin/ and its plug-in folders, as ProfileForm finds them.</summary>
    static class Layout
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Layout).Assembly.Location), ".."));

        /// <summary>Makes bin/ the current directory, as the start command does.</summary>
        public static void EnterBin() { Directory.SetCurrentDirectory(Bin); }

        /// <summary>
        /// Single throws unless exactly one component in the folder matches, so an absent or
        /// duplicated name fails the test at once.
        /// </summary>
        public static T Component<T>(string folder, string name) where T : IGenericComponent
        {
            return LoadComponents<T>(Path.Combine(Bin, folder)).Single(c => c.ToString() == name);
        }

        /// <summary>
        /// The same rule holds for the Guid: exactly one component must carry it.
        /// </summary>
        public static T Component<T>(string folder, Guid guid) where T : IGenericComponent
        {
            return LoadComponents<T>(Path.Combine(Bin, folder)).Single(c => c.Guid == guid);
        }

        public static string TempDir()
        {
            // A new Guid per call keeps the folders of different tests apart; nothing here deletes
            // them.
            string dir = Path.Combine(Path.GetTempPath(), "rf-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
