using System;

namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// File System error that implements IError interface.
	/// </summary>
	public class FileSystemError : IError
	{
        /// <summary> Error code for File System has not been initialized yet. </summary>
        public const uint NotYetInitialized = 5000;
        /// <summary> Error code for File System has already been initialized. </summary>
        public const uint AlreadyInitialized = 5001;
        /// <summary> Error code for File System detected invalid parameters. </summary>
        public const uint InvalidParameter = 5002;
        /// <summary> Error code for File System could not find a file. </summary>
        public const uint FileNotFound = 5003;
        /// <summary> Error code for File System could not load a file. </summary>
        public const uint FileNotLoaded = 5004;
        /// <summary> Error code for File System could not save a file. </summary>
        public const uint FileNotSaved = 5005;
        /// <summary> Error code for File System function is not supported. </summary>
        public const uint NotImplemented = 5006;

        /// <summary> Error code that indicates a predefined exception has occurred. </summary>
        public const uint ExceptionError = 5999;

        /// <summary>
        /// Holds one of the error code constants above, or any other value, which ToString reports
        /// as unknown.
        /// </summary>
        private uint m_code;

        /// <summary>
        /// Empty unless the object was built from an exception string, in which case Code is
        /// ExceptionError.
        /// </summary>
        private string m_ex;

        /// <summary>
        /// Initializes the object with an error code.
        /// </summary>
        /// <param name="code">
        /// Error code of type uint to be assigned.
        /// </param>
		public FileSystemError(uint code)
		{
            m_code = code;
            m_ex = "";
		}

        /// <summary>
        /// Intializes the object with an exception error.
        /// </summary>
        /// <param name="ex">
        /// String containing exception error.
        /// </param>
        public FileSystemError(string ex)
        {
            // Any exception text is reported under the single code ExceptionError, so callers
            // cannot tell exception kinds apart by Code alone.
            m_code = ExceptionError;
            m_ex = ex;
        }

        /// <see cref="IError.Code">
        /// See IError for documentation.
        /// </see>
        public uint Code
        {
            get
            {
                return m_code;
            }
        }

        /// <see cref="IError.ToString()">
        /// See IError for documentation.
        /// </see>
        public override string ToString()
        {
            // Codes outside the listed constants fall through to a generic description rather than
            // throwing.
            switch (m_code)
            {
                case NotYetInitialized:
                    return "File System has not been initialized yet";

                case AlreadyInitialized:
                    return "File System has already been initialized";

                case InvalidParameter:
                    return "File System has received invalid parameters to a function call";

                case FileNotFound:
                    return "Could not find file at specified location";

                case FileNotLoaded:
                    return "Could not load file";

                case FileNotSaved:
                    return "Could not save file";

                case NotImplemented:
                    return "The requested function is not implemented by File System";

                case ExceptionError:
                    // Returns the stored exception text, which can be empty if an empty string was
                    // passed to the string constructor.
                    return m_ex;

                default:
                    return "Unknown error code";
            }
        }
	}
}
