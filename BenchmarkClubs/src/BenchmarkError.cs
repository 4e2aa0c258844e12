namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// Extends the base error handler, such that it also supports
	/// re-initialization of an interface component:
	/// </summary>
	public class BenchmarkError : IError
	{
		/// <summary>
		/// Error code reserved for the "not yet initialized" event (see class Level0Error).
		/// </summary>
		public const uint NotYetInitialized = 2200;

		/// <summary>
		/// Error code reserved for the "already initialized" event (see class Level0Error).
		/// </summary>
		public const uint AlreadyInitialized = 2201;

		/// <summary>
		/// Error code reserved for the "invalid parameter" event (see class Level0Error).
		/// </summary>
		public const uint InvalidParameter = 2202;



		/// <summary>
		/// Contains the error code associated with this error class instance.
		/// </summary>
		private uint m_code;



		/// <summary>
		/// Constructor of class BenchmarkError.
		/// <para>Inits the new instance of class BenchmarkError.
		/// The created object adheres to GUI standard GUI-05.</para>
		/// </summary>
		/// <param name="code">The error code by which to initialize the instance.</param>
		public BenchmarkError(
			// Parameters taken by the constructor:
			uint code
		)
		{
			// --- Constructor's body:
			m_code = code;
			// --- End of constructor's body.
		}



		/// <summary>
		/// Read-only property to access the error code associated with this error class instance.
		/// </summary>
		public uint Code
		{
			get
			{
				return m_code;
			}
		}



		public override string ToString()
		{
			// --- Method's body:
			switch (m_code)
			{
				case NotYetInitialized:  return "Interface has not been initialized yet";
				case AlreadyInitialized: return "Interface has already been initialized";
				case InvalidParameter:   return "Interface has received invalid parameters to a function call";
			}
			return "Unknown error code";
			// --- End of method's body.
		}
	}
}
