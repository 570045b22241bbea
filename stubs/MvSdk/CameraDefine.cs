// Stand-in for MindVision's camera SDK (MvApi): the types the CalbeFen driver uses, with the SDK's values.
// On a machine with the camera, the vendor's SDK wrapper takes the place of this project.
using System;

public enum CameraSdkStatus
{
    CAMERA_STATUS_SUCCESS = 0,
    CAMERA_STATUS_NOT_INITIALIZED = -5,
    CAMERA_STATUS_PARAMETER_INVALID = -6,
    CAMERA_STATUS_TIME_OUT = -12
}
public enum emImageFormat : uint
{
    CAMERA_MEDIA_TYPE_MONO8 = 0x01080001,
    CAMERA_MEDIA_TYPE_MONO10 = 0x01100003,
    CAMERA_MEDIA_TYPE_MONO12 = 0x01100005,
    CAMERA_MEDIA_TYPE_MONO14 = 0x01100025,
    CAMERA_MEDIA_TYPE_MONO16 = 0x01100007
}
public enum emExtTrigSignal
{
    EXT_TRIG_LEADING_EDGE = 0,
    EXT_TRIG_TRAILING_EDGE = 1,
    EXT_TRIG_HIGH_LEVEL = 2,
    EXT_TRIG_LOW_LEVEL = 3
}
/// <summary>
/// Empty in this stub; the SDK's structure carries the device's identity fields.
/// </summary>
public struct tSdkCameraDevInfo
{
}
public struct tSdkMediaType
{
    public uint iMediaType;
}
public struct tSdkResolutionRange
{
    public int iHeightMax;
    public int iHeightMin;
    public int iWidthMax;
    public int iWidthMin;
}
public struct tSdkImageResolution
{
    public int iIndex;
    public int iVOffsetFOV;
    public int iHeightFOV;
    public int iWidth;
    public int iHeight;
}
public struct tSdkCameraCapbility
{
    public IntPtr pMediaTypeDesc;
    public int iMediaTypdeDesc;
    public tSdkResolutionRange sResolutionRange;
}
public struct tSdkFrameHead
{
    public uint uiMediaType;
    public uint uBytes;
    public int iWidth;
    public int iHeight;
}
public delegate void CAMERA_SNAP_PROC(int hCamera, IntPtr pFrameBuffer, ref tSdkFrameHead pFrameHead, IntPtr pContext);
public delegate void CAMERA_CONNECTION_STATUS_CALLBACK(int hCamera, uint MSG, uint uParam, IntPtr pContext);
