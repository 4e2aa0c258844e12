/*
 * Lets an object save to and restore from a stream, reporting success.
 */
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
    public interface IStorageObject
    {
        bool ToStream(Stream stream);
        bool FromStream(Stream stream);
    }
}
