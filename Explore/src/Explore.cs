/*
 * Implements the Profile generic and interface component contracts for an exploration tool.
 * Initialize stores the storage, offline and online components, Run passes this object to a modal
 * ExploreForm, and Terminate ends the session. A boolean flag fixes the call order: Run and
 * Terminate return NotYetInitialized until Initialize succeeds, and a second Initialize returns
 * AlreadyInitialized.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback
{
    public class Explore : Profile.IInterfaceComponent, Profile.IGenericComponent
    {
        #region Data Members

        bool           m_initialized;
        Guid           m_guid;
        Assembly       m_assembly;
        IOnlineComponent m_onlineComponent;
        IOfflineComponent m_offlineComponent;
        IStorageComponent m_storageComponent;
        /// <summary>
        /// One Success instance, created in the constructor, is returned by every successful call.
        /// </summary>
        IError         m_success;

        #endregion

        #region Properties

        public IOnlineComponent OnlineComponent
        {
            get { return m_onlineComponent; }
        }

        public IOfflineComponent OfflineComponent
        {
            get { return m_offlineComponent; }
        }

        public IStorageComponent StorageComponent
        {
            get { return m_storageComponent; }
        }

        #endregion

        public Explore()
        {
            m_initialized = false;
            m_guid = new Guid("{AE9D8140-CF66-45ac-A86C-8F84549C5B62}");
            m_assembly = Assembly.GetExecutingAssembly();
            m_success = new Success();
        }

        #region IGenericComponent Members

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
            return "Explore_ISPA2009";
        }

        #endregion

        #region IInterfaceComponent Members

        /// <summary>
        /// Null checks run before the initialization check, so a null argument reports
        /// InvalidParameter even on an initialized instance; nothing is stored unless both checks
        /// pass.
        /// </summary>
        public IError Initialize(IStorageComponent storageComponent, IOfflineComponent offlineComponent, IOnlineComponent onlineComponent)
        {
            if (storageComponent == null || offlineComponent == null || onlineComponent == null)
            {
                return new ExploreError(ExploreError.InvalidParameter);
            }

            if (m_initialized == true)
            {
                return new ExploreError(ExploreError.AlreadyInitialized);
            }

            m_onlineComponent = onlineComponent;
            m_offlineComponent = offlineComponent;
            m_storageComponent = storageComponent;

            m_initialized = true;

            return m_success;
        }

        /// <summary>
        /// Only the flag is cleared; the component references stay set until a later Initialize
        /// replaces them.
        /// </summary>
        public IError Terminate()
        {
            if (m_initialized == false)
            {
                return new ExploreError(ExploreError.NotYetInitialized);
            }

            m_initialized = false;

            return m_success;
        }

        public IError Run()
        {
            if (m_initialized == false)
            {
                return new ExploreError(ExploreError.NotYetInitialized);
            }

            // The form's Error is read inside the using block, before the form is disposed; any
            // dialog result other than OK returns that error instead of success.
            using (ExploreForm form = new ExploreForm(this))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return form.Error;
                }
            }

            return m_success;
        }

        #endregion

    }
}
