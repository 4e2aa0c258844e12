/*
 * Carries a numeric error code that Benchmark returns when it is called before Initialize,
 * initialized twice, or given a null component, and turns each known code into a readable message.
 */
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback
{
	public class BenchmarkError : IError
	{
		/// <summary>
		/// Codes are nonzero because callers treat Code 0 as success.
		/// </summary>
		public const uint NotYetInitialized = 2100;
		public const uint AlreadyInitialized = 2101;
		public const uint InvalidParameter = 2102;

		private uint m_code;

		public BenchmarkError(uint code)
		{
			m_code = code;
		}

		public uint Code
		{
			get { return m_code; }
		}

		/// <summary>
		/// Any code other than the three constants, such as 2103, falls through the switch to the
		/// generic message.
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
			}
			return "Unknown error code";
		}
	}
}
