/*
 * Represents an error as a numeric code and turns it into a readable message. The code is either
 * one of the fixed codes in the 3300 range or ExceptionError (3999) paired with free text. The
 * code constructor leaves the text empty, and the string constructor always uses ExceptionError.
 * As a result, ToString returns the stored text only for ExceptionError and a fixed sentence for
 * every other listed code.
 */
using System;

namespace TaldeRo.RelevanceFeedback
{
    public class KMError : IError
    {
        #region Error codes
        /// <summary>
        /// Codes 3300 to 3312 are consecutive; a new code needs a matching case in ToString or it
        /// is reported as unknown.
        /// </summary>
        public const uint NotYetInitialized = 3300;
        public const uint AlreadyInitialized = 3301;
        public const uint InvalidParameter = 3302;
        public const uint Cancel = 3303;
        public const uint Error = 3304;
        public const uint CorruptDatabase = 3305;
        public const uint CorruptSynthetic = 3306;
        public const uint MissingDLL = 3307;
        public const uint InitializeDLL = 3308;
        public const uint ImageLoadError = 3309;
        public const uint ImageFeatureError = 3310;
        public const uint NotImplemented = 3311;
        public const uint ParseCategoriesError = 3312;
        public const uint ExceptionError = 3999;
        #endregion

        private uint m_code;
        /// <summary>
        /// Message text, filled only by the string constructor and shown only for ExceptionError.
        /// </summary>
        private string m_ex;
        
        /// <summary>
        /// Create a new error from an error code
        /// </summary>
        public KMError(uint code)
        {
            m_code = code;
            m_ex = "";
        }

        /// <summary>
        /// Create a new error from a message
        /// </summary>
        public KMError(string ex)
        {
            // Fixing the code here is what makes ToString return the given text.
            m_code = ExceptionError;
            m_ex = ex;
        }

        /// <summary>
        /// Get the error code for this error
        /// </summary>
        public uint Code
        {
            get { return m_code; }
        }

        /// <summary>
        /// Convert the error to a textual description
        /// </summary>
        public override string ToString()
        {
            // Codes outside the listed constants fall through to the default text instead of
            // throwing.
            switch (m_code)
            {
                case NotYetInitialized:
                    return "KLT/MPEG-7 has not been initialized yet";
                case AlreadyInitialized:
                    return "KLT/MPEG-7 has already been initialized";
                case InvalidParameter:
                    return "KLT/MPEG-7 has received invalid parameters to a function call";
                case Cancel:
                    return "KLT/MPEG-7 initialization cancelled";
                case Error:
                    return "An error occurred during KLT/MPEG-7 calculation";
                case CorruptDatabase:
                    return "KLT/MPEG-7 database has become corrupted";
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
                    return "The requested function is not implemented by KLT/MPEG-7";
                case ParseCategoriesError:
                    return "Could not parse the category xml files";
                case ExceptionError:
                    return m_ex;
                default:
                    return "Unknown error code";
            }
        }
    }
}
