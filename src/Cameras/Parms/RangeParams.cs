/*
 * Declares the four float range parameters that Camera.OpenCamera can apply. Each constructor
 * takes max, min and value; for example, new Gain(16, 0, 2) gives Max 16, Min 0 and Value 2.
 */
namespace Cameras.Parms
{
    public class AcquisitionFrameRate : RangeParam
    {
        public AcquisitionFrameRate(float max, float min, float value) : base(max, min, value)
        {
        }
    }
    public class ExposureTime : RangeParam
    {
        public ExposureTime(float max, float min, float value) : base(max, min, value)
        {
        }
    }
    public class Gain : RangeParam
    {
        public Gain(float max, float min, float value) : base(max, min, value)
        {
        }
    }
    public class DigitalShift : RangeParam
    {
        public DigitalShift(float max, float min, float value) : base(max, min, value)
        {
        }
    }
}
