/*
 * Wraps a numeric error code of the Standard interface component and turns the codes it knows into
 * messages.
 */
namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// Error codes of the Standard interface component.
	/// </summary>
	public class StandardError : IError
	{
		public const uint NotYetInitialized = 2300;
		public const uint AlreadyInitialized = 2301;
		public const uint InvalidParameter = 2302;

		private uint m_code;

		public StandardError(uint code)
		{
			m_code = code;
		}

		public uint Code
		{
			get { return m_code; }
		}

		/// <summary>
		/// Any code other than the three constants, including 0, gives the unknown-code message.
		/// </summary>
		public override string ToString()
		{
			switch (m_code)
			{
				case NotYetInitialized:
					return "Interface has not been initialized yet";
				case AlreadyInitialized:
					return "Interface has already been initialized";
				case InvalidParameter:
					return "Interface has received invalid parameters to a function call";
				default:
					return "Unknown error code";
			}
		}
	}
}
