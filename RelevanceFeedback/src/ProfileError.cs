/*
 * Carries a numeric error code for profile operations and turns it into a message for the user
 * through ToString.
 */
using System;

namespace TaldeRo.RelevanceFeedback
{
    public class ProfileError : IError
    {
        public const UInt32 EmptyDirectoryName = 9000;
        public const UInt32 EmptyProfileName = 9001;
        public const UInt32 ProfileNameAlreadyExists = 9002;

        public const UInt32 ExceptionError = 9999;

        private UInt32 m_code;
        private string m_ex;

        public ProfileError(UInt32 code)
        {
            m_code = code;
            m_ex = "";
        }

        /// <summary>
        /// Wraps exception text: the code becomes ExceptionError, so ToString returns this text
        /// unchanged.
        /// </summary>
        public ProfileError(string ex)
        {
            m_code = ExceptionError;
            m_ex = ex;
        }

        public UInt32 Code
        {
            get { return m_code; }
        }

        public override string ToString()
        {
            switch (m_code)
            {
                case EmptyDirectoryName:
                    return "Please provide a fully qualified path";
                case EmptyProfileName:
                    return "Please provide a valid name";
                case ProfileNameAlreadyExists:
                    return "A profile with the same name already exists";
                case ExceptionError:
                    return m_ex;
                // Codes other than the named constants, passed through the numeric constructor,
                // fall back to a generic message.
                default:
                    return "Unknown error code";
            }
        }
    }
}
