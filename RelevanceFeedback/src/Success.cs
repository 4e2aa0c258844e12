/*
 * Result that means success: Code is always 0, the value that callers such as RunProfile compare
 * against.
 */
namespace TaldeRo.RelevanceFeedback
{
    public class Success : IError
    {
        #region Constructors

        public Success()
        {
        }

        #endregion

        #region IError Members

        public uint Code
        {
            get { return 0u; }
        }

        public override string ToString()
        {
            return "Success";
        }

        #endregion
    }
}
