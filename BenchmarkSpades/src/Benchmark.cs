/*
 * Holds an online, an offline and a storage component handed over by Initialize, and shows them
 * through a modal BenchmarkForm when Run is called. Run and Terminate return NotYetInitialized
 * until Initialize succeeds. A second Initialize fails with AlreadyInitialized until Terminate
 * resets the flag.
 */
using static TaldeRo.RelevanceFeedback.Profile;
using System;
using System.Reflection;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
	public class Benchmark : IInterfaceComponent
	{
		/// <summary>
		/// Set only by a successful Initialize and cleared by Terminate, which leaves the stored
		/// components in place.
		/// </summary>
		private bool m_initialized;
		private Guid m_guid;
		private Assembly m_assembly;

		private IOnlineComponent m_onlineComponent;
		private IOfflineComponent m_offlineComponent;
		private IStorageComponent m_storageComponent;
		/// <summary>
		/// One shared success object is returned by every successful call.
		/// </summary>
		private IError m_success;

		public IOnlineComponent OnlineComponent { get { return m_onlineComponent; } }
		public IOfflineComponent OfflineComponent { get { return m_offlineComponent; } }
		public IStorageComponent StorageComponent { get { return m_storageComponent; } }



		public Benchmark()
		{
			m_initialized = false;
			m_guid = new Guid("{D1D75865-3EB8-4aa1-B887-1AC27C3C5EF0}");
			m_assembly = Assembly.GetExecutingAssembly();
			m_success = new Success();
		}

		public Guid Guid
		{
			get { return m_guid ; }
		}

		public Assembly Assembly
		{
			get { return m_assembly; }
		}

		public override string ToString()
		{
			return "BenchmarkSpades";
		}

		public IError Initialize(IStorageComponent storageComponent, IOfflineComponent offlineComponent, IOnlineComponent onlineComponent)
		{
			// Nulls are checked first, so a null argument reports InvalidParameter even when
			// already initialized.
			if (storageComponent == null || offlineComponent == null || onlineComponent == null)
				return new BenchmarkError(BenchmarkError.InvalidParameter);

			if (m_initialized)
				return new BenchmarkError(BenchmarkError.AlreadyInitialized);

			m_onlineComponent = onlineComponent;
			m_offlineComponent = offlineComponent;
			m_storageComponent = storageComponent;

			m_initialized = true;
			return m_success;
		}


		public IError Terminate()
		{
			if (!m_initialized)
				return new BenchmarkError(BenchmarkError.NotYetInitialized);

			m_initialized = false;

			return m_success;
		}

		


		public IError Run()
		{
			if (!m_initialized)
				return new BenchmarkError(BenchmarkError.NotYetInitialized);

			// Disposing the form closes its current online session; any result but OK returns the
			// form's Error.
			using (BenchmarkForm form = new BenchmarkForm(this))
			{
				if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return form.Error;
			}
			return m_success;
		}
	}
}
