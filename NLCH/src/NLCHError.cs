/*
 * Carries a numeric result code for the histogram component, and turns that code into a readable
 * message through ToString. Fixed codes come from the constants, and errors built from text get
 * ExceptionError with the text as their message.
 */
namespace TaldeRo.RelevanceFeedback
{
    public class NLCHError : IError
    {
        public const uint NotYetInitialized = 0xD48;
        public const uint AlreadyInitialized = 0xD49;
        public const uint InvalidParameter = 0xD4A;
        public const uint Cancel = 0xD4B;
        public const uint Error = 0xD4C;
        public const uint CorruptDatabase = 0xD4D;
        public const uint CorruptSynthetic = 0xD4E;
        public const uint ImageLoadError = 0xD4F;
        public const uint ImageFeatureError = 0xD50;
        public const uint NotImplemented = 0xD51;
        public const uint ParseCategoriesError = 0xD52;

        /// <summary>
        /// Used only by the text constructor. ToString returns the stored text for it.
        /// </summary>
        public const uint ExceptionError = 0xF9F;

        private uint m_code;
        private string m_ex;

        public NLCHError(uint code)
        {
            m_code = code;
            m_ex = "";
        }

        /// <summary>
        /// Used for caught exceptions, so the message holds the exception text.
        /// </summary>
        public NLCHError(string ex)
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
            // The case labels repeat the constant values. A code outside them, including any
            // passed in from elsewhere, gives the unknown-code message.
            switch (m_code)
            {
                case 0xD48:
                    return "Non-Linear Color Histogram has not been initialized yet";
                case 0xD49:
                    return "Non-Linear Color Histogram has already been initialized";
                case 0xD4A:
                    return "Non-Linear Color Histogram has received invalid parameters to a function call";
                case 0xD4B:
                    return "Non-Linear Color Histogram initialization cancelled";
                case 0xD4C:
                    return "An error occurred during Non-Linear Color Histogram calculation";
                case 0xD4D:
                    return "Non-Linear Color Histogram database has become corrupted";
                case 0xD4E:
                    return "The synthetic image features have become corrupted";
                case 0xD4F:
                    return "Could not load image";
                case 0xD50:
                    return "Could not load image features";
                case 0xD51:
                    return "The requested function is not implemented by Non-Linear Color Histogram";
                case 0xD52:
                    return "Could not parse the category xml files";
                case 0xF9F:
                    return m_ex;
                default:
                    return "Unknown error code";
            }
        }
    }
}
