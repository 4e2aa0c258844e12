/*
 * Holds the storage, offline and online components passed to Initialize and, once initialized,
 * shows a modal StandardForm from Run. Initialize, Terminate and Run share the m_initialized flag,
 * so Run and Terminate fail until Initialize succeeds, and a second Initialize fails until
 * Terminate is called.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// Interface component that shows StandardForm; Run needs a prior successful Initialize.
	/// </summary>
	public class Standard : Profile.IInterfaceComponent
	{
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

		public Standard()
		{
			m_initialized = false;
			m_guid = new Guid("{3838A270-A985-499F-8D06-5D9E1A87D41A}");
			m_assembly = Assembly.GetExecutingAssembly();
			// A single Success instance is created here and returned by every successful call.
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
			return "Standard";
		}

		public IError Initialize(Profile.IStorageComponent storageComponent, Profile.IOfflineComponent offlineComponent, Profile.IOnlineComponent onlineComponent)
		{
			// The null check comes before the initialized check, so a null argument reports
			// InvalidParameter even when the component is already initialized.
			if (storageComponent == null || offlineComponent == null || onlineComponent == null)
				return new StandardError(StandardError.InvalidParameter);

			if (m_initialized)
				return new StandardError(StandardError.AlreadyInitialized);

			m_onlineComponent = onlineComponent;
			m_offlineComponent = offlineComponent;
			m_storageComponent = storageComponent;

			m_initialized = true;
			return m_success;
		}

		public IError Terminate()
		{
			if (!m_initialized)
				return new StandardError(StandardError.NotYetInitialized);

			// Only the flag is cleared; the stored components stay referenced until a later
			// Initialize replaces them.
			m_initialized = false;
			return m_success;
		}

		public IError Run()
		{
			if (!m_initialized)
				return new StandardError(StandardError.NotYetInitialized);

			using (StandardForm form = new StandardForm(this))
			{
				// Any result other than OK, such as Cancel, returns the form's Error, and the
				// using block still disposes the form.
				if (form.ShowDialog() != DialogResult.OK)
					return form.Error;
			}
			return m_success;
		}
	}
}
