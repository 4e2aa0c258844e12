namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// Error codes of the Rocchio relevance feedback component.
	/// </summary>
	/// <remarks>Determined by IError.</remarks>
	public class RocchioError : IError
	{
		#region Members, Constructors

		/// <summary>Specification: The component was not initialized yet, but a non-initializing function was called.</summary>
		public const uint NotYetInitialized = 4000;

		/// <summary>Specification: The component was initialized twice.</summary>
		public const uint AlreadyInitialized = 4001;

		/// <summary>Specification: Some parameters of a function call were invalid.</summary>
		public const uint InvalidParameter = 4002;

		/// <summary>Specification: An image which is mentioned by its representation got corrupted.</summary>
		public const uint ImageLoadError = 4003;

		/// <summary>Specification: Image feature of corrupted image was not stored in offline database.</summary>
		public const uint ImageFeatureError = 4004;

		/// <summary>Specification: No relevant and no irrelevant image ids were transmitted.</summary>
		public const uint NoFeedback = 4005;

		/// <summary>Specification: The functionality is not yet implemented.</summary>
		public const uint NotImplemented = 4006;

		/// <summary>Store the error code.</summary>
		uint m_code;

		/// <summary>Create a new instance and set the error code.</summary>
		/// <param name="code">the error code</param>
		public RocchioError(uint code)
		{
			// Any value is accepted; codes outside the constants below only change the text given
			// by ToString.
			m_code = code;
		}
		#endregion
		#region Properties

		/// <summary>Return the error code, which may be an external or internal one.</summary>
		public uint Code { get { return m_code; } }

		/// <summary>Return a printable text representation.</summary>
		/// <returns>a string</returns>
		public override string ToString()
		{
			// Codes 4000 to 4006 each map to one message; everything else falls through to the
			// generic text.
			switch (m_code)
			{
				case NotYetInitialized: return "Rocchio has not been initialized yet";
				case AlreadyInitialized: return "Rocchio has already been initialized";
				case InvalidParameter: return "Rocchio has received invalid parameters to a function call";
				case ImageLoadError: return "Could not load image";
				case ImageFeatureError: return "Could not load image features";
				case NoFeedback: return "You did not provide any feedback";
				case NotImplemented: return "The requested function is not implemented by Rocchio";
				// Shared fallback for codes that are not one of the Rocchio constants, such as
				// external codes passed in.
				default: return "Unknown error code";
			}
		}
		#endregion
	}
}
