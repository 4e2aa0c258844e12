/*
 * Holds one numeric failure code and turns it into readable text; Explore creates these when a
 * call is made in the wrong state or with missing components, and hosts can read Code or call
 * ToString.
 */
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Error codes for this plug-in run from 2100 to 2103; any other code is reported as unknown.
    /// </summary>
    public class ExploreError : IError
    {
        #region Data Members

        private uint m_code;

        #endregion

        public const uint NotYetInitialized = 2100;
        public const uint AlreadyInitialized = 2101;
        public const uint InvalidParameter = 2102;
        public const uint NotImplemented = 2103;

        /// <summary>
        /// Any uint is accepted unchecked, so Code returns it unchanged even when ToString cannot
        /// name it.
        /// </summary>
        public ExploreError(uint code)
        {
            m_code = code;
        }

        #region IError Members

        public uint Code
        {
            get { return m_code; }
        }

        /// <summary>
        /// Example: new ExploreError(2102) matches InvalidParameter and returns the
        /// invalid-parameters message.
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
                case NotImplemented:
                    return "The requested function is not implemented";
                default:
                    return "Unknown error code";
            }
        }

        #endregion
    }
}
