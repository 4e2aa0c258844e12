using System;

namespace TaldeRo
{
    namespace RelevanceFeedback
    {
        /// <summary>
        /// Error object for holding return codes from most of the Rocchio profile component class's methods.
        /// </summary>
        public class RocchioError : IError
        {
            /// <summary>
            /// An error code representing that the Rocchio module has not been inialized.
            /// </summary>
            public const UInt32 NotYetInitialized = 4000;

            /// <summary>
            /// An error code representing that the Rocchio profile component has already been initialized.
            /// </summary>
            public const UInt32 AlreadyInitialized = 4001;

            /// <summary>
            /// An error code representing that an invalid parameter was passed to a method.
            /// </summary>
            public const UInt32 InvalidParameter = 4002;

            /// <summary>
            /// An error code representing that the RF component could not load an image.
            /// </summary>
            public const UInt32 ImageLoadError = 4003;

            /// <summary>
            /// An error code representing that the RF component could not extract image features.
            /// </summary>
            public const UInt32 ImageFeatureError = 4004;

            /// <summary>
            /// An error code representing that the algorithm presented with no reason to update.
            /// </summary>
            public const UInt32 NoFeedback = 4005;

            /// <summary>
            /// Returned when a requested operation is not supported by this component; ToString
            /// maps it to its own message.
            /// </summary>
            public const UInt32 NotImplemented = 4006;

            /// <summary>
            /// Holds the error code.
            /// </summary>
            private UInt32 m_code;

            /// <summary>
            /// Constructor taking an error code.
            /// 
            /// Uses the error codes defined in this class to return specific information about the nature of the error occured.
            /// </summary>
            /// <param name="code">The code describing which error occured.</param>
            public RocchioError(UInt32 code)
            {
                // Any value is accepted, including codes not defined here; such codes only change
                // what ToString reports.
                m_code = code;
            }

            /// <summary>
            /// Retrieves the holded error code.
            /// </summary>
            public UInt32 Code
            {
                get
                {
                    return m_code;
                }
            }

            /// <summary>
            /// Gets a string representation of this object.
            /// </summary>
            /// <returns>A string representation of this object.</returns>
            public override string ToString()
            {
                // Codes outside the constants above fall through to the default text instead of
                // throwing, so a foreign code can still be displayed.
                switch (m_code)
                {
                    case NotYetInitialized:
                        return "Rocchio has not been initialized yet";
                    case AlreadyInitialized:
                        return "Rocchio has already been initialized";
                    case InvalidParameter:
                        return "Rocchio has received invalid parameters to a function call";
                    case ImageLoadError:
                        return "Could not load image";
                    case ImageFeatureError:
                        return "Could not load image features";
                    case NoFeedback:
                        return "You did not provide any feedback";
                    case NotImplemented:
                        return "The requested function is not implemented by Rocchio";
                    default:
                        return "Unknown error code";
                }
            }
        }
    }
}
