/*
 * Bundles a named profile folder with four pluggable components (interface, offline, online and
 * storage) and provides the static operations around them. LoadComponents finds components by
 * creating instances of public classes from DLLs in a folder. CreateProfile writes a profile.xml
 * that records each chosen component's Guid, and LoadProfiles reads those files back and matches
 * the Guids against the components it was given. RunProfile initializes storage, offline, online
 * and interface in that order, each receiving the ones before it, then runs the interface and
 * terminates all four. Every operation reports through IError, where a Code of 0 means success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using System.Drawing;
using System.Drawing.Drawing2D;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Every field is set once in the constructor and exposed only through getters, so a profile
    /// keeps referring to the component instances it was created or loaded with.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Holds the profile folder's name: the name given to CreateProfile, or the subfolder name
        /// found by LoadProfiles.
        /// </summary>
        private string m_name;
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Holds the full path of the profile folder, built as directory plus separator plus name;
        /// RunProfile passes it to the storage component's Initialize.
        /// </summary>
        private string m_location;
        public string Location
        {
            get { return m_location; }
        }

        #region Interface Component

        private IInterfaceComponent m_interfaceComponent;
        public IInterfaceComponent InterfaceComponent
        {
            get { return m_interfaceComponent; }
        }

        #endregion
        #region Offline Component

        private IOfflineComponent m_offlineComponent;
        public IOfflineComponent OfflineComponent
        {
            get { return m_offlineComponent; }
        }

        #endregion
        #region Online Component

        private IOnlineComponent m_onlineComponent;
        public IOnlineComponent OnlineComponent
        {
            get { return m_onlineComponent; }
        }

        #endregion
        #region Storage Component

        private IStorageComponent m_storageComponent;
        public IStorageComponent StorageComponent
        {
            get { return m_storageComponent; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Arguments are stored as given, without checks; both static callers reach this point only
        /// after reading each component's Guid, so none of them is null here.
        /// </summary>
        public Profile(string name, string location, IInterfaceComponent interfaceComponent, IOfflineComponent offlineComponent, IOnlineComponent onlineComponent, IStorageComponent storageComponent)
        {
            m_name = name;
            m_location = location;

            m_interfaceComponent = interfaceComponent;
            m_offlineComponent = offlineComponent;
            m_onlineComponent = onlineComponent;
            m_storageComponent = storageComponent;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Returns only the name, so a list control that shows this profile displays its folder
        /// name.
        /// </summary>
        public override string ToString()
        {
            return m_name;
        }

        #endregion

        #region Static

        /// <summary>
        /// Initializes in dependency order: storage with the profile location, offline with
        /// storage, online with storage and offline, then interface with all three. A nonzero Code
        /// at any step terminates only the components already initialized, in reverse order, and
        /// returns a ProfileError naming the failed stage followed by the inner error's text. The
        /// results of Terminate are not checked.
        /// </summary>
        public static IError RunProfile(Profile profile)
        {
            {
                IError status;
                {
                    status = profile.StorageComponent.Initialize(profile.Location);
                    if (status.Code != 0u) return new ProfileError("Could not initialize storage component\n" + status.ToString());
                }
                {
                    status = profile.OfflineComponent.Initialize(profile.StorageComponent);
                    if (status.Code != 0u) { profile.StorageComponent.Terminate(); return new ProfileError("Could not initialize offline component\n" + status.ToString()); }
                }
                {
                    status = profile.OnlineComponent.Initialize(profile.StorageComponent, profile.OfflineComponent);
                    if (status.Code != 0u) { profile.OfflineComponent.Terminate(); profile.StorageComponent.Terminate(); return new ProfileError("Could not initialize online component\n" + status.ToString()); }
                }
                {
                    status = profile.InterfaceComponent.Initialize(profile.StorageComponent, profile.OfflineComponent, profile.OnlineComponent);
                    if (status.Code != 0u) { profile.OnlineComponent.Terminate(); profile.OfflineComponent.Terminate(); profile.StorageComponent.Terminate(); return new ProfileError("Could not initialize interface component\n" + status.ToString()); }
                }

                {
                    // Run's status is held while online, offline, storage and then interface are
                    // terminated, so cleanup happens whether or not Run succeeded; a failure is
                    // reported only after that.
                    status = profile.InterfaceComponent.Run();
                    profile.OnlineComponent.Terminate();
                    profile.OfflineComponent.Terminate();
                    profile.StorageComponent.Terminate();
                    profile.InterfaceComponent.Terminate();
                    if (status.Code != 0u) return new ProfileError("Could not run interface component\n" + status.ToString());
                }
            }

            return new Success();
        }

        /// <summary>
        /// Creates the profile folder and its profile.xml, and assigns profile only when every step
        /// succeeds, otherwise leaving it null. Empty inputs return ProfileError constants. Any
        /// exception, such as from a null argument or an I/O error, is caught and returned as a
        /// ProfileError carrying the exception text. A folder created before a later step fails
        /// stays on disk.
        /// </summary>
        public static IError CreateProfile(string directory, string name, IInterfaceComponent interfaceComponent, IOfflineComponent offlineComponent, IOnlineComponent onlineComponent, IStorageComponent storageComponent, out Profile profile)
        {
            profile = null;

            try
            {
                if (directory.Length == 0) return new ProfileError(ProfileError.EmptyDirectoryName);
                if (name.Length == 0) return new ProfileError(ProfileError.EmptyProfileName);

                // The parent directory is created on demand. The profile folder itself must not
                // exist yet, so an existing name yields ProfileNameAlreadyExists instead of being
                // overwritten.
                if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

                // For example, directory "profiles" and name "demo" give "profiles/demo" on a
                // system whose separator is '/', and the XML then goes to
                // "profiles/demo/profile.xml".
                string location = directory + Path.DirectorySeparatorChar + name;
                if (Directory.Exists(location)) return new ProfileError(ProfileError.ProfileNameAlreadyExists);
                else Directory.CreateDirectory(location);

                {
                    // Writes a declaration and a profile root with interface, offline, online and
                    // storage children, each holding a component Guid as text. LoadProfiles reads
                    // these children strictly in this order, so the order here must match it.
                    XmlDocument xmldoc = new XmlDocument();

                    {
                        XmlNode xmlnode = xmldoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                        xmldoc.AppendChild(xmlnode);
                    }

                    XmlElement profileElement = xmldoc.CreateElement("profile");
                    xmldoc.AppendChild(profileElement);
                    {
                        XmlElement xmlelement = xmldoc.CreateElement("interface");
                        xmlelement.InnerText = interfaceComponent.Guid.ToString();
                        profileElement.AppendChild(xmlelement);
                        xmlelement = xmldoc.CreateElement("offline");
                        xmlelement.InnerText = offlineComponent.Guid.ToString();
                        profileElement.AppendChild(xmlelement);
                        xmlelement = xmldoc.CreateElement("online");
                        xmlelement.InnerText = onlineComponent.Guid.ToString();
                        profileElement.AppendChild(xmlelement);
                        xmlelement = xmldoc.CreateElement("storage");
                        xmlelement.InnerText = storageComponent.Guid.ToString();
                        profileElement.AppendChild(xmlelement);
                    }

                    xmldoc.Save(location + Path.DirectorySeparatorChar + "profile.xml");
                }

                // Built only after Save returns, so a profile handed back always has its
                // profile.xml on disk.
                profile = new Profile(name, location, interfaceComponent, offlineComponent, onlineComponent, storageComponent);
            }
            catch (Exception e)
            {
                return new ProfileError(e.ToString());
            }

            return new Success();
        }

        /// <summary>
        /// Deletes the profile folder recursively, along with profile.xml and everything else
        /// inside it. A missing folder or a locked file raises an exception, which comes back as a
        /// ProfileError instead of escaping to the caller.
        /// </summary>
        public static IError RemoveProfile(string directory, string name)
        {
            try
            {
                if (directory.Length == 0) return new ProfileError(ProfileError.EmptyDirectoryName);
                if (name.Length == 0) return new ProfileError(ProfileError.EmptyProfileName);

                Directory.Delete(directory + Path.DirectorySeparatorChar + name, true);
            }
            catch (Exception e)
            {
                return new ProfileError(e.ToString());
            }

            return new Success();
        }

        /// <summary>
        /// Treats each subfolder of directory as a candidate profile and returns only those whose
        /// profile.xml fully resolves; a missing directory yields an empty list. The subfolder's
        /// name becomes the profile name, and no name is read from the XML.
        /// </summary>
        public static List<Profile> LoadProfiles(string directory, List<IInterfaceComponent> interfaceComponents, List<IOfflineComponent> offlineComponents, List<IOnlineComponent> onlineComponents, List<IStorageComponent> storageComponents)
        {
            List<Profile> profiles = new List<Profile>();

            if (Directory.Exists(directory))
            {
                DirectoryInfo directoryinfo = new DirectoryInfo(directory);
                DirectoryInfo[] directoryinfos = directoryinfo.GetDirectories();
                foreach (DirectoryInfo entry in directoryinfos)
                {
                    // Any failure in this block skips this folder and the scan moves on. Examples
                    // are a missing or malformed profile.xml, text that is not a Guid, or an
                    // absent child element whose null node throws when Name is read.
                    try
                    {
                        string location = directory + Path.DirectorySeparatorChar + entry.Name;
                        XmlDocument xmldoc = new XmlDocument();
                        xmldoc.Load(location + Path.DirectorySeparatorChar + "profile.xml");

                        XmlElement profileElement = xmldoc.DocumentElement;
                        // Each check below skips the folder silently on a mismatch: the root must
                        // be profile, and its first four children must be interface, offline,
                        // online and storage, in that order.
                        if (profileElement.Name != "profile") continue;

                        IInterfaceComponent ic = null;
                        IOfflineComponent oc = null;
                        IOnlineComponent hc = null;
                        IStorageComponent sc = null;

                        XmlNode xmlnode = profileElement.FirstChild;
                        if (xmlnode.Name != "interface") continue;
                        // Uses a linear search by Guid, and the first equal Guid wins, so a later
                        // component with the same Guid is never chosen. A Guid with no match among
                        // the loaded components drops the profile; the other three sections follow
                        // the same pattern.
                        Guid guid = new Guid(xmlnode.InnerText);
                        foreach (IInterfaceComponent entry2 in interfaceComponents)
                        {
                            if (guid.Equals(entry2.Guid))
                            {
                                ic = entry2;
                                break;
                            }
                        }
                        if (ic == null) continue;

                        xmlnode = xmlnode.NextSibling;
                        if (xmlnode.Name != "offline") continue;
                        guid = new Guid(xmlnode.InnerText);
                        foreach (IOfflineComponent entry2 in offlineComponents)
                        {
                            if (guid.Equals(entry2.Guid))
                            {
                                oc = entry2;
                                break;
                            }
                        }
                        if (oc == null) continue;

                        xmlnode = xmlnode.NextSibling;
                        if (xmlnode.Name != "online") continue;
                        guid = new Guid(xmlnode.InnerText);
                        foreach (IOnlineComponent entry2 in onlineComponents)
                        {
                            if (guid.Equals(entry2.Guid))
                            {
                                hc = entry2;
                                break;
                            }
                        }
                        if (hc == null) continue;

                        xmlnode = xmlnode.NextSibling;
                        if (xmlnode.Name != "storage") continue;
                        guid = new Guid(xmlnode.InnerText);
                        foreach (IStorageComponent entry2 in storageComponents)
                        {
                            if (guid.Equals(entry2.Guid))
                            {
                                sc = entry2;
                                break;
                            }
                        }
                        if (sc == null) continue;

                        Profile profile = new Profile(entry.Name, location, ic, oc, hc, sc);
                        profiles.Add(profile);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }

            return profiles;
        }

        /// <summary>
        /// Opens every .dll in directory and creates one instance, through the parameterless
        /// constructor, of each public class that implements T. Directory.GetFiles sits outside the
        /// try, so a missing directory throws to the caller, while errors inside a single file only
        /// skip that file.
        /// </summary>
        public static List<T> LoadComponents<T>(string directory)
        {
            List<T> components = new List<T>();

            string[] filenames = Directory.GetFiles(directory, "*.dll");
            foreach (string filename in filenames)
            {
                try
                {
                    Assembly assembly = Assembly.LoadFile(filename);
                    // GetTypes also returns non-public types, hence the IsClass and IsNotPublic
                    // filters. IsNotPublic is false for nested types, so nested classes are not
                    // filtered out by it.
                    Type[] exportedtypes = assembly.GetTypes();
                    foreach (Type type in exportedtypes)
                    {
                        if (!type.IsClass) continue;
                        if (type.IsNotPublic) continue;

                        Type[] interfaces = type.GetInterfaces();
                        // GetInterfaces includes interfaces inherited through other interfaces, so
                        // a class implementing IOfflineComponent also matches when T is
                        // IGenericComponent. The array is cast to IList<Type> so that Contains can
                        // be called on it.
                        if (!((IList<Type>)interfaces).Contains(typeof(T))) continue;

                        // An abstract class, a missing parameterless constructor or a constructor
                        // that throws raises an exception here. That exception abandons the
                        // remaining types of this file, but components already added from it stay
                        // in the list.
                        T comp = (T)Activator.CreateInstance(type);
                        components.Add(comp);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return components;
        }

        #endregion

        #region Interfaces

        /// <summary>
        /// Shared identity of every component: profile.xml stores this Guid and LoadProfiles
        /// matches it, so it must stay the same across runs for saved profiles to load again.
        /// </summary>
        public interface IGenericComponent
        {
            #region Properties

            Guid Guid { get; }
            Assembly Assembly { get; }

            #endregion

            #region Functions

            string ToString();

            #endregion
        }

        /// <summary>
        /// Initialized last, with the other three components, and driven by the Run call in
        /// RunProfile.
        /// </summary>
        public interface IInterfaceComponent : IGenericComponent
        {
            #region Functions

            IError Initialize(IStorageComponent storageComponent, IOfflineComponent offlineComponent, IOnlineComponent onlineComponent);
            IError Terminate();

            IError Run();

            #endregion
        }

        /// <summary>
        /// Initialized with storage alone, then passed on to the online and interface components.
        /// Its image queries fill out parameters or lists supplied by the caller and report through
        /// IError.
        /// </summary>
        public interface IOfflineComponent : IGenericComponent
        {
            #region Properties

            int FeatureCount { get; }
            int ImageCount { get; }
            List<Category> CategoryList { get; }

            #endregion

            #region Functions

            IError Initialize(IStorageComponent storageComponent);
            IError Terminate();

            IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists);

            IError GetImageOriginal(int identifier, out Bitmap image);
            IError GetImageStandard(int identifier, out Bitmap image);
            IError GetImageThumbnail(int identifier, out Bitmap image);
            IError GetImageCategories(int identifier, List<Category> categories);
            IError GetImageFeatures(int identifier, out float[] features);
            IError GetImageRepresentation(int identifier, out Representation representation);

            IError GetNearestImages(float[] features, List<ImageDistance> distanceList);
            IError GetDistance(float[] features1, float[] features2, out float distance);

            IError SynthesizeImage(float[] features, out int identifier);
            IError SynthesizeImage(float[] features, out int identifier, out Bitmap thumbnail);

            #endregion
        }

        /// <summary>
        /// Initialized with storage and offline. Session ids from NewSession are what the
        /// image-query methods and CloseSession take.
        /// </summary>
        public interface IOnlineComponent : IGenericComponent
        {
            #region Functions

            IError Initialize(IStorageComponent storageComponent, IOfflineComponent offlineComponent);
            IError Terminate();

            IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists);

            IError NewSession(out int sessionId);
            IError CloseSession(int sessionId);

            IError GetRandomImages(int sessionId, List<Representation> resultList);
            IError GetBetterImages(int sessionId, List<Representation> relevantList, List<Representation> irrelevantList, params List<Representation>[] resultLists);

            #endregion
        }

        /// <summary>
        /// Initialized first, with the profile folder path from RunProfile, and then handed to
        /// every other component.
        /// </summary>
        public interface IStorageComponent : IGenericComponent
        {
            #region Functions

            IError Initialize(string directory);
            IError Terminate();

            IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists);

            IError LoadFile(string folder, string file, out byte[] data);
            IError LoadObject(string folder, string file, IStorageObject obj);

            IError SaveFile(string folder, string file, byte[] data);
            IError SaveObject(string folder, string file, IStorageObject obj);

            IError DeleteFile(string folder, string file);
            IError ExistsFile(string folder, string file, out bool exists);

            #endregion
        }

        #endregion
    }
}
