using System;
using System.Reflection;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// Actual implementation of a component that implements a back-end for clubs algorithm.
	/// </summary>
	public class Benchmark : IInterfaceComponent, IGenericComponent
	{
		/// <summary>
		/// Whether the background thread has been initialized (this is done only once).
		/// </summary>
		private bool m_initialized;

		/// <summary>
		/// The component-specific identifier (GUID).
		/// </summary>
		private Guid m_guid;

		/// <summary>
		/// The assembly associated with this component.
		/// </summary>
		private Assembly m_assembly;

		/// <summary>
		/// Contains a reference to an object whose class implements the online component interface.
		/// </summary>
		private IOnlineComponent m_onlineComponent;

		/// <summary>
		/// Contains a reference to an object whose class implements the offline component interface.
		/// </summary>
		private IOfflineComponent m_offlineComponent;

		/// <summary>
		/// Contains a reference to an object whose class implements the storage component interface.
		/// </summary>
		private IStorageComponent m_storageComponent;

		/// <summary>
		/// Contains a reference to an object whose class represents success.
		/// </summary>
		private IError m_success;



		/// <summary>
		/// Read-only property to request a reference to this component's online component.
		/// </summary>
		public IOnlineComponent OnlineComponent
		{
			get
			{
				return m_onlineComponent;
			}
		}



		/// <summary>
		/// Read-only property to request a reference to this component's offline component.
		/// </summary>
		public IOfflineComponent OfflineComponent
		{
			get
			{
				return m_offlineComponent;
			}
		}



		/// <summary>
		/// Read-only property to request a reference to this component's storage component.
		/// </summary>
		public IStorageComponent StorageComponent
		{
			get
			{
				return m_storageComponent;
			}
		}



		/// <summary>
		/// Constructor of class Benchmark.
		/// <para>Inits the new instance of class Benchmark.
		/// The created object adheres to GUI standard GUI-03.</para>
		/// </summary>
		public Benchmark(
		)
		{
			// --- Constructor's body:
			// Init private data members:
			m_initialized = false;
			// Initialize static data members:
			m_guid = new Guid("{94583AAF-896F-464a-A444-45F638BA7111}");
			m_assembly = Assembly.GetExecutingAssembly();
			m_success = new Success(); 
			// --- End of constructor's body.
		}

		#region IComponent

		/// <summary>
		/// Read-only property to request the GUID of this component.
		/// </summary>
		public Guid Guid
		{
			get
			{
				return m_guid;
			}
		}



		/// <summary>
		/// Read-only property to request the assembly instance of this component.
		/// </summary>
		public Assembly Assembly
		{
			get
			{
				return m_assembly;
			}
		}


		/// <summary>
		/// Retrieves the identifier of an instance of this class.
		/// The returned string is component-specific.
		/// It is recommended to output non-essential information only, as it is for debugging purposes and 
		/// and is intended for human consumption.
		/// </summary>
		public override string ToString()
		{
			// --- Method's body:
			return "BenchmarkClubs";
			// --- End of method's body.
		}
		#endregion

		#region IInterfaceComponent Method Implementations

		/// <summary>
		/// Initializes the component.
		/// This initialization method must be invoked (successfully) once before
		/// any worker methods may be legally accessed.
		/// Unless explicited specified otherwise a successful invocation consumes
		/// any further invocations to this method within this interface component.
		/// Termination may be performed through invocation of the Terminate() method.
		/// Each interface component is responsible for its own initialization and termination
		/// issues.
		/// 
		/// Initialization of this interface component object consists of registering a device
		/// such that the base system can make input available.
		/// </summary>
		/// <param name="storageComponent">Pointer to an object whose class implements the storage component interface.</param>
		/// /// <param name="offlineComponent">Pointer to an object whose class implements the offline component interface.</param>
		/// <param name="onlineComponent">Pointer to an object whose class implements the online component interface.</param>
		/// <returns>
		/// Error code:
		///  RI_E_ALREADY_INITIALIZED:
		///   This interface component has already been initialized.
		///  RI_E_INVALID_PARAM:
		///   A null pointer has been passed.
		///  RI_S_SUCCESS:
		///   The component is initialized successfully.
		/// </returns>
		public IError Initialize(
			// Parameters taken by the method:
			IStorageComponent storageComponent,
			IOfflineComponent offlineComponent,
			IOnlineComponent onlineComponent
		)
		{
			// --- Method's body:
			// Check on invalid parameter:
			if (storageComponent == null || offlineComponent == null || onlineComponent == null)
			{
				// Null arguments are checked before the re-initialization guard, so null input
				// reports InvalidParameter even on an initialized component.
				return new BenchmarkError(BenchmarkError.InvalidParameter);
			}
			// Check on re-initialization:
			if (m_initialized)
			{
				// A second Initialize leaves the previously stored components in place.
				return new BenchmarkError(BenchmarkError.AlreadyInitialized);
			}
			// Provide components:
			m_onlineComponent = onlineComponent;
			m_offlineComponent = offlineComponent;
			m_storageComponent = storageComponent;
			// Set object variables:
			m_initialized = true;
			// Return success:
			return m_success;
			// --- End of method's body.
		}



		/// <summary>
		/// Terminates the component.
		/// This termination method must be invoked (successfully) once as a closure followed
		/// by an initialization (using Initialize()).
		/// Unless explicited specified otherwise a successful invocation consumes
		/// any further invocations to this method within this interface component.
		/// Initialization may be performed through invocation of the Initialize() method.
		/// Each interface component is responsible for its own termination and initialization
		/// issues.
		/// 
		/// Termination of this interface component object consists in deregistering the
		/// device driver such that the base system can no longer make input available.
		/// </summary>
		/// <returns>
		/// Error code:
		///  RI_E_NOT_YET_INITIALIZED:
		///   This interface component has not been initialized yet.
		///  RI_S_SUCCESS:
		///   The component is uninitialized successfully.
		/// </returns>
		public IError Terminate()
		{
			// --- Method's body:
			// Check on terminating a non-initialized interface component:
			if (!m_initialized)
			{
				// Terminate only clears the flag; the component references stay stored until the
				// next Initialize replaces them.
				return new BenchmarkError(BenchmarkError.NotYetInitialized);
			}
			// Indicate that the interface component has not been initialized yet:
			m_initialized = false;
			// Return success:
			return m_success;
			// --- End of method's body.
		}



		/// <summary>
		/// Runs the component.
		/// This run method must be invoked (successfully) once as a closure followed
		/// by an initialization (using Initialize()). No other instances of components are required.
		/// Unless explicited specified otherwise a successful invocation consumes
		/// any further invocations to this method within this interface component.
		/// Termination may be performed through invocation of the Terminate() method.
		/// Each interface component is responsible for its own termination and initialization
		/// issues.
		/// </summary>
		/// <returns>
		/// RI_E_NOT_YET_INITIALIZED:
		///  This interface component has not been initialized yet.
		/// RI_S_SUCCESS:
		///  The component is run successfully.
		/// </returns>
		public IError Run()
		{
			// --- Method's body:
			// Check on running a non-initialized interface component:
			if (!m_initialized)
			{
				// Run requires Initialize first, because the form reads all three components in
				// its constructor.
				return new BenchmarkError(BenchmarkError.NotYetInitialized);
			}
			// Perform run-time component here:
			using (BenchmarkForm f = new BenchmarkForm(this))
			{
				// Any close other than OK, including the window close box, is returned as the
				// form's Error, which the constructor sets to success.
				if (f.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					return f.Error;
				}
			}
			// Return success:
			return m_success;
			// --- End of method's body.
		}
		#endregion
	}
}
