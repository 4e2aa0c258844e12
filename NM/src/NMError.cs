/*
 * Holds either a fixed numeric code or, for caught exceptions, the exception text. Code exposes
 * the number and ToString turns it into a message.
 */
namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Error codes for this component lie in 3500-3512, plus 3999 for errors that carry an
    /// exception text.
    /// </summary>
    public class NMError : IError
    {
        /// <summary>
        /// The codes run consecutively from 3500; a new code also needs its own case in ToString,
        /// or its message is "Unknown error code".
        /// </summary>
        public const uint NotYetInitialized = 3500;
        public const uint AlreadyInitialized = 3501;
        public const uint InvalidParameter = 3502;
        public const uint Cancel = 3503;
        public const uint Error = 3504;
        public const uint CorruptDatabase = 3505;
        public const uint CorruptSynthetic = 3506;
        public const uint MissingDLL = 3507;
        public const uint InitializeDLL = 3508;
        public const uint ImageLoadError = 3509;
        public const uint ImageFeatureError = 3510;
        public const uint NotImplemented = 3511;
        public const uint ParseCategoriesError = 3512;

        /// <summary>
        /// Only the string constructor sets this code. Passing it to the numeric constructor leaves
        /// m_ex empty, so ToString then returns an empty string.
        /// </summary>
        public const uint ExceptionError = 3999;

        private uint m_code;
        /// <summary>
        /// Empty unless the string constructor was used; ToString reads it only for ExceptionError.
        /// </summary>
        private string m_ex;

        public NMError(uint code)
        {
            m_code = code;
            // Numeric codes get an empty text instead of null, so m_ex always holds a string after
            // this constructor.
            m_ex = "";
        }

        /// <summary>
        /// Any string given here makes the code ExceptionError, and ToString returns the text
        /// unchanged.
        /// </summary>
        public NMError(string ex)
        {
            m_code = ExceptionError;
            // The text is stored as given, so a null ex would make ToString return null.
            m_ex = ex;
        }

        public uint Code
        {
            get { return m_code; }
        }

        /// <summary>
        /// Each known code maps to a fixed message; codes outside the list give "Unknown error
        /// code".
        /// </summary>
        public override string ToString()
        {
            // The public constants serve directly as case labels because they are compile-time
            // uint constants of the same type as m_code.
            switch (m_code)
            {
                case NotYetInitialized:
                    return "NMCH/MPEG-7 has not been initialized yet";
                case AlreadyInitialized:
                    return "NMCH/MPEG-7 has already been initialized";
                case InvalidParameter:
                    return "NMCH/MPEG-7 has received invalid parameters to a function call";
                case Cancel:
                    return "NMCH/MPEG-7 initialization cancelled";
                case Error:
                    return "An error occurred during NMCH/MPEG-7 calculation";
                case CorruptDatabase:
                    return "NMCH/MPEG-7 database has become corrupted";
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
                    return "The requested function is not implemented by NMCH/MPEG-7";
                case ParseCategoriesError:
                    return "Could not parse the category xml files";
                case ExceptionError:
                    // Returns the stored text as given, with no prefix naming the component.
                    return m_ex;
                default:
                    return "Unknown error code";
            }
        }
    }
}
