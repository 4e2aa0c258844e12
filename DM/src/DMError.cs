/*
 * Wraps an error number and turns it into readable text. Codes 3200 to 3212 name fixed failures,
 * and 3999 carries text taken from an exception. Code exposes the number, and ToString maps each
 * known code to a fixed message, returns the stored text for ExceptionError, or gives a fallback
 * for any other value.
 */
namespace TaldeRo.RelevanceFeedback
{
	public class DMError : IError
	{
		public const uint NotYetInitialized = 3200;
		public const uint AlreadyInitialized = 3201;
		public const uint InvalidParameter = 3202;
		public const uint Cancel = 3203;
		public const uint Error = 3204;
		public const uint CorruptDatabase = 3205;
		public const uint CorruptSynthetic = 3206;
		public const uint MissingDLL = 3207;
		public const uint InitializeDLL = 3208;
		public const uint ImageLoadError = 3209;
		public const uint ImageFeatureError = 3210;
		public const uint NotImplemented = 3211;
		public const uint ParseCategoriesError = 3212;
		public const uint ExceptionError = 3999;

		private uint m_code;
		/// <summary>
		/// Text shown only when the code is ExceptionError; the numeric constructor leaves it
		/// unused.
		/// </summary>
		private string m_ex;

		/// <summary>
		/// Any uint is accepted unchecked, so new DMError(3300) gives "Unknown error code" from
		/// ToString.
		/// </summary>
		public DMError(uint code)
		{
			m_code = code;
			m_ex = "";
		}

		/// <summary>
		/// Always records ExceptionError, so Code returns 3999 and ToString returns the given text
		/// unchanged.
		/// </summary>
		public DMError(string ex)
		{
			m_code = ExceptionError;
			m_ex = ex;
		}

		public uint Code
		{
			get { return m_code; }
		}

		public override string ToString()
		{
			switch(m_code)
			{
				case NotYetInitialized:
					return "DCT/MPEG-7 has not been initialized yet";
				case AlreadyInitialized:
					return "DCT/MPEG-7 has already been initialized";
				case InvalidParameter:
					return "DCT/MPEG-7 has received invalid parameters to a function call";
				case Cancel:
					return "DCT/MPEG-7 initialization cancelled";
				case Error:
					return "An error occurred during DCT/MPEG-7 calculation";
				case CorruptDatabase:
					return "DCT/MPEG-7 database has become corrupted";
				case CorruptSynthetic:
					return "The synthetic image features have become corrupted";
				case MissingDLL:
					return "The MPEG-7.dll file is missing";
				case InitializeDLL:
					return "The MPEG-7.dll helper file could not be initialized";
				case ImageLoadError:
					return "Could not load image";
				case ImageFeatureError:
					return "Could not load image features";
				case NotImplemented:
					return "The requested function is not implemented by DCT/MPEG-7";
				case ParseCategoriesError:
					return "Could not parse the category xml files";
				case ExceptionError:
					return m_ex;
				// Reached by any code outside the listed constants.
				default:
					return "Unknown error code";
			}
		}
	}
}
