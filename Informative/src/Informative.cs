/*
 * Wraps InformativeForm as a Profile interface component with a fixed Guid. Initialize stores the
 * storage, offline and online components and marks the instance ready. Run shows the form modally,
 * and Terminate clears the ready flag. Every method reports through IError, returning one shared
 * Success instance on success and a new InformativeError otherwise.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Interface component that shows InformativeForm; Run needs a prior successful Initialize.
    /// </summary>
    public class Informative : Profile.IInterfaceComponent
    {
        /// <summary>
        /// Set only by a successful Initialize and cleared by Terminate; Run and Terminate both
        /// refuse to work while it is false.
        /// </summary>
        private bool m_initialized;
        private Guid m_guid;
        private Assembly m_assembly;

        private Profile.IOnlineComponent m_onlineComponent;
        private Profile.IOfflineComponent m_offlineComponent;
        private Profile.IStorageComponent m_storageComponent;
        private IError m_success;

        public Profile.IOnlineComponent OnlineComponent { get { return m_onlineComponent; } }
        public Profile.IOfflineComponent OfflineComponent { get { return m_offlineComponent; } }
        public Profile.IStorageComponent StorageComponent { get { return m_storageComponent; } }

        public Informative()
        {
            m_initialized = false;
            // A constant value, so every instance reports the same Guid.
            m_guid = new Guid("{AC7DB64E-2269-4C0C-8CC9-C787C05C6794}");
            m_assembly = Assembly.GetExecutingAssembly();
            // One Success instance is created here and returned by every successful call rather
            // than allocating a new one each time.
            m_success = new Success();
        }

        public Guid Guid
        {
            get { return m_guid; }
        }

        public Assembly Assembly
        {
            get { return m_assembly; }
        }

        public override string ToString()
        {
            return "Informative";
        }

        public IError Initialize(Profile.IStorageComponent storageComponent, Profile.IOfflineComponent offlineComponent, Profile.IOnlineComponent onlineComponent)
        {
            // Nulls are checked before the initialized flag, so a null argument reports
            // InvalidParameter even on an instance that is already initialized.
            if (storageComponent == null || offlineComponent == null || onlineComponent == null)
                return new InformativeError(InformativeError.InvalidParameter);

            if (m_initialized)
                return new InformativeError(InformativeError.AlreadyInitialized);

            m_onlineComponent = onlineComponent;
            m_offlineComponent = offlineComponent;
            m_storageComponent = storageComponent;

            m_initialized = true;
            return m_success;
        }

        public IError Terminate()
        {
            if (!m_initialized)
                return new InformativeError(InformativeError.NotYetInitialized);

            // Only the flag is cleared; the stored components stay referenced, so the properties
            // still return them and Initialize may be called again.
            m_initialized = false;
            return m_success;
        }

        public IError Run()
        {
            if (!m_initialized)
                return new InformativeError(InformativeError.NotYetInitialized);

            // The form gets this component so it can reach the stored components through the
            // properties; using disposes it after the dialog closes, and any result other than OK
            // returns the form's Error.
            using (InformativeForm form = new InformativeForm(this))
            {
                if (form.ShowDialog() != DialogResult.OK)
                    return form.Error;
            }
            return m_success;
        }
    }
}
