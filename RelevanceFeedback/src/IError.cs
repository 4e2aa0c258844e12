/*
 * Contract for an error value carrying a numeric code and text.
 */
namespace TaldeRo.RelevanceFeedback
{
    public interface IError
    {
        uint            Code    { get; }

        string          ToString();
    }
}
