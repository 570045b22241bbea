/*
 * Declares the camera event signatures, the empty info types handed to Camera's constructor, and
 * the frame record sent with GrabedData.
 */
namespace Cameras
{
    public delegate void GrabedDataEvent(GrabData data);
    public delegate void ConnectionLostEvent();
    /// <summary>
    /// The params array lets one notification carry several changed parameters at once.
    /// </summary>
    public delegate void ParamChangedEvent(params EnumParamType[] paramTypes);

    public interface ICameraInfo
    {
    }
    public class FigSpecInf
    {
    }
    public class GrabData
    {
        public int Samples { get; set; }
        public int Bands { get; set; }
        public EnumPixelFormat PixelFormat { get; set; }
        public byte[] Values { get; set; }
        public long Milliseconds { get; set; }
    }
}
