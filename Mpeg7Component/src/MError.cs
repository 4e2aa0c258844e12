/*
 * Wraps either a numeric error code or a free-form message as an IError, and ToString turns the
 * code into a fixed English description. The uint constructor takes any code, including ones that
 * match none of the constants below. The string constructor always sets code 3999 (ExceptionError)
 * and keeps the message, which ToString returns only for that code.
 */
using System;
using TaldeRo.RelevanceFeedback;

namespace TaldeRo.RelevanceFeedback
{
  public class MError: IError
  {
    public MError(uint code)
    {
      m_code = code;
      // The message starts empty, so new MError(3999U) reports an empty string rather than null.
      m_ex = "";
    }
    public MError(string ex)
    {
      m_code = ExceptionError;
      m_ex = ex;
    }

    public uint Code { get { return m_code; } }

    public override string ToString()
    {
      switch (m_code)
      {
        case NotYetInitialized: return "MPEG-7 has not been initialized yet";
        case AlreadyInitialized: return "MPEG-7 has already been initialized";
        case InvalidParameter: return "MPEG-7 has received invalid parameters to a function call";
        case Cancel: return "MPEG-7 initialization cancelled";
        case Error: return "An error occurred during MPEG-7 calculation";
        case CorruptDatabase: return "MPEG-7 database has become corrupted";
        case CorruptSynthetic: return "The synthetic image features have become corrupted";
        case MissingDLL: return "The MPEG-7.dll file is missing";
        case InitializeDLL: return "The MPEG-7.dll helper file could not be initialized";
        case ImageLoadError: return "Could not load image";
        case ImageFeatureError: return "Could not load image features";
        case NotImplemented: return "The requested function is not implemented by MPEG-7";
        case ParseCategoriesError: return "Could not parse the category xml files";
        // This is the one case that returns stored text, so the result depends on which
        // constructor was used.
        case ExceptionError: return m_ex;
        // Any code without a matching constant lands here; for example, new MError(42) yields this
        // text.
        default: return "Unknown error code";
      }
    }

    public const UInt32 NotYetInitialized = 3600U;
    public const UInt32 AlreadyInitialized = 3601U;
    public const UInt32 InvalidParameter = 3602U;
    public const UInt32 Cancel = 3603U;
    public const UInt32 Error = 3604U;
    public const UInt32 CorruptDatabase = 3605U;
    public const UInt32 CorruptSynthetic = 3606U;
    public const UInt32 MissingDLL = 3607U;
    public const UInt32 InitializeDLL = 3608U;
    public const UInt32 ImageLoadError = 3609U;
    public const UInt32 ImageFeatureError = 3610U;
    public const UInt32 NotImplemented = 3611U;
    public const UInt32 ParseCategoriesError = 3612U;
    /// <summary>
    /// This code lies outside the 3600–3612 range, so Code alone tells a stored message apart from
    /// the library status codes.
    /// </summary>
    public const UInt32 ExceptionError = 3999U;

    private uint m_code;
    private string m_ex;
  }
}
