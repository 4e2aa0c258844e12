/*
 * Describes a pixel format by colour space and derives its channel count: one for grayscale and
 * three for any other value.
 */
namespace TaldeRo.RelevanceFeedback
{
    public class PixelType
    {
        public enum ColorSpace { RGB, GRAYSCALE };

        private ColorSpace m_color;
        private int m_channels;

        public ColorSpace Color { get { return m_color; } }
        public int Channels { get { return m_channels; } }

        public PixelType(ColorSpace color)
        {
            m_color = color;
            if (color == ColorSpace.GRAYSCALE)
                m_channels = 1;
            else
                m_channels = 3;
        }
    }
}
