/*
 * KLTError carries a numeric failure code, fixed at construction, that callers read through Code.
 * Codes 3000 to 3010 stand for fixed failures, and 3999 marks an error built from exception text.
 * ToString turns the code into a readable message.
 */
namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// These error codes are what callers compare through IError.Code. ToString turns each known
    /// code into its message.
    /// </summary>
    public class KLTError : IError
    {
        public const uint NotYetInitialized = 3000;
        public const uint AlreadyInitialized = 3001;
        public const uint InvalidParameter = 3002;
        public const uint Cancel = 3003;
        public const uint Error = 3004;
        public const uint CorruptDatabase = 3005;
        public const uint CorruptSynthetic = 3006;
        public const uint ImageLoadError = 3007;
        public const uint ImageFeatureError = 3008;
        public const uint NotImplemented = 3009;
        public const uint ParseCategoriesError = 3010;

        /// <summary>
        /// This code is only used by the string constructor, which carries the exception text as
        /// its message.
        /// </summary>
        public const uint ExceptionError = 3999;

        /// <summary>
        /// Set only by the constructors and never changed afterwards, since the class has no
        /// setter.
        /// </summary>
        private uint m_code;
        /// <summary>
        /// Stays empty for the numeric constructor, so only the string constructor gives ToString
        /// any text to return.
        /// </summary>
        private string m_ex;

        /// <summary>
        /// Any uint is accepted, including values outside the constants above. Passing 3999 here
        /// gives code ExceptionError with empty text, so ToString returns an empty string.
        /// </summary>
        public KLTError(uint code)
        {
            m_code = code;
            m_ex = "";
        }

        /// <summary>
        /// The code is always 3999, whatever the text. If the text is null, ToString returns null.
        /// </summary>
        public KLTError(string ex)
        {
            m_code = ExceptionError;
            m_ex = ex;
        }

        public uint Code
        {
            get
            {
                return m_code;
            }
        }

        public override string ToString()
        {
            // The case labels can use the fields directly because each one is a const.
            switch (m_code)
            {
                case NotYetInitialized:
                    return "KLT has not been initialized yet";
                case AlreadyInitialized:
                    return "KLT has already been initialized";
                case InvalidParameter:
                    return "KLT has received invalid parameters to a function call";
                case Cancel:
                    return "KLT initialization cancelled";
                case Error:
                    return "An error occurred during KLT calculation";
                case CorruptDatabase:
                    return "KLT database has become corrupted";
                case CorruptSynthetic:
                    return "The synthetic image features have become corrupted";
                case ImageLoadError:
                    return "Could not load image";
                case ImageFeatureError:
                    return "Could not load image features";
                case NotImplemented:
                    return "The requested function is not implemented by KLT";
                case ParseCategoriesError:
                    return "Could not parse the category xml files";
                // For exception errors the stored exception text is returned in place of a fixed
                // message.
                case ExceptionError:
                    return m_ex;
                // Any code without a constant, such as 0 or 3011, ends up here.
                default:
                    return "Unknown error code";
            }
        }
    }
}
