/*
 * Wraps a tSdkCameraDevInfo as an ICameraInfo so it can be passed to a camera constructor.
 */
namespace Cameras.CalbeFen.Entitys
{
    public class CalbeFenCameraInfo : ICameraInfo
    {
        public tSdkCameraDevInfo Camera { get; set; }
    }
}
