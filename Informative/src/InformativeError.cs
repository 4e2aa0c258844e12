namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Encapsulates Informative error codes.
    /// </summary>
    public class InformativeError : IError
    {
        /// <summary>
        /// The interface could not execute the function, as the Initialize method was not called yet.
        /// </summary>
        public const uint NotYetInitialized = 2000;

        /// <summary>
        /// The interface was already initialized.
        /// </summary>
        public const uint AlreadyInitialized = 2001;

        /// <summary>
        /// The interface received one or more invalid parameters to a function.
        /// </summary>
        public const uint InvalidParameter = 2002;

        private uint m_code;

        /// <summary>
        /// Initializes a InformativeError.
        /// </summary>
        /// <param name="code">The code that is described by this InformativeError instance.</param>
        public InformativeError(uint code)
        {
            m_code = code;
        }

        /// <summary>
        /// Gets the code.
        /// </summary>
        public uint Code
        {
            get
            {
                return m_code;
            }
        }

        /// <summary>
        /// Gets a translation of the code into a descriptive string.
        /// </summary>
        /// <returns>A string describing the error code.</returns>
        public override string ToString()
        {
            // Codes outside the three constants defined here fall through to a generic message
            // instead of throwing.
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
