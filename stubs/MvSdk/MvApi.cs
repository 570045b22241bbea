// Stand-in for MindVision's camera SDK (MvApi): the calls the CalbeFen driver makes, on one camera
// simulated in memory. The sensor is 320 samples by 256 bands, starts on a reduced resolution preset
// and offers Mono8, Mono10 and Mono12. A frame is a fixed scene scaled by exposure time and gain,
// clipped to the format's bit depth and flipped by the hardware mirror settings.
// Unplug() stops its frames and reports the lost connection, as pulling its cable would.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

public static class MvApi
{
    /// <summary>
    /// Every call here ignores its hCamera argument and acts on the one simulated Camera, whereas
    /// the SDK selects the camera by the handle that CameraInit returned.
    /// </summary>
    private const int Handle = 1;
    private const CameraSdkStatus Success = CameraSdkStatus.CAMERA_STATUS_SUCCESS;
    private const double MinExposureTime = 100, MaxExposureTime = 1e6;
    private const float MinGain = 1, MaxGain = 16;
    private static readonly (emImageFormat Format, int Bits)[] MediaTypes =
    {
        (emImageFormat.CAMERA_MEDIA_TYPE_MONO8, 8),
        (emImageFormat.CAMERA_MEDIA_TYPE_MONO10, 10),
        (emImageFormat.CAMERA_MEDIA_TYPE_MONO12, 12)
    };
    private static readonly tSdkImageResolution[] Presets =
    {
        new tSdkImageResolution { iIndex = 0, iWidth = 320, iHeight = 256, iHeightFOV = 256 },
        new tSdkImageResolution { iIndex = 1, iWidth = 160, iHeight = 128, iVOffsetFOV = 64, iHeightFOV = 128 }
    };
    private static readonly IntPtr MediaTypeDesc = Marshal.AllocHGlobal(MediaTypes.Length * Marshal.SizeOf<tSdkMediaType>());
    private static readonly object Sync = new object();
    private static int NumBuffers = 8;
    private static bool Opened;
    private static Device Camera = new Device();

    private class Device
    {
        public tSdkImageResolution Resolution = Presets[1];
        public uint AeState = 1;
        public double ExposureTime = 10000;
        public float Gain = MinGain;
        public int FrameRate;
        public int MediaType;
        public int TriggerMode;
        public int ExtTrigSignal;
        public int[] Mirror = new int[2];
        public bool Playing;
        public DateTime NextFrame;
        public Queue<(tSdkFrameHead Head, IntPtr Buffer)> Frames = new Queue<(tSdkFrameHead Head, IntPtr Buffer)>();
        public CAMERA_CONNECTION_STATUS_CALLBACK ConnectionStatus;
        public IntPtr Context;
    }

    public static void Unplug()
    {
        CameraPause(Handle);
        Camera.ConnectionStatus?.Invoke(Handle, 0, 0, Camera.Context);
    }
    public static CameraSdkStatus CameraSetSysOption(string optionName, string value)
    {
        int.TryParse(value, out var count);
        return Store(optionName == "NumBuffers" && count > 0, () => NumBuffers = count);
    }
    /// <summary>
    /// pCameraInfo is ignored here, so the result only reflects whether this stub's single camera
    /// was initialised, whereas the SDK checks the device that the info describes.
    /// </summary>
    public static CameraSdkStatus CameraIsOpened(ref tSdkCameraDevInfo pCameraInfo, out bool pOpened)
    {
        pOpened = Opened;
        return Success;
    }
    /// <summary>
    /// This stub always succeeds, resets the camera to its defaults and ignores pCameraInfo,
    /// emParamLoadMode and emTeam, whereas the SDK opens the described device, loads the parameter
    /// set those arguments select, and fails when no such camera is present.
    /// </summary>
    public static CameraSdkStatus CameraInit(ref tSdkCameraDevInfo pCameraInfo, int emParamLoadMode, int emTeam, ref int pCameraHandle)
    {
        pCameraHandle = Handle;
        return Store(true, () =>
        {
            Camera = new Device();
            Opened = true;
        });
    }
    public static CameraSdkStatus CameraUnInit(int hCamera)
    {
        if (!Opened)
            return CameraSdkStatus.CAMERA_STATUS_NOT_INITIALIZED;
        CameraClearBuffer(hCamera);
        return Store(true, () => Opened = false);
    }
    public static CameraSdkStatus CameraGetCapability(int hCamera, out tSdkCameraCapbility pCameraInfo)
    {
        for (int i = 0; i < MediaTypes.Length; i++)
        {
            var mediaType = new tSdkMediaType { iMediaType = (uint)MediaTypes[i].Format };
            Marshal.StructureToPtr(mediaType, MediaTypeDesc + i * Marshal.SizeOf<tSdkMediaType>(), false);
        }
        pCameraInfo = new tSdkCameraCapbility
        {
            pMediaTypeDesc = MediaTypeDesc,
            iMediaTypdeDesc = MediaTypes.Length,
            sResolutionRange = new tSdkResolutionRange { iWidthMax = Presets[0].iWidth, iWidthMin = 16, iHeightMax = Presets[0].iHeight, iHeightMin = 16 }
        };
        return Success;
    }
    public static CameraSdkStatus CameraGetImageResolution(int hCamera, out tSdkImageResolution psCurVideoSize)
    {
        psCurVideoSize = Camera.Resolution;
        return Success;
    }
    public static CameraSdkStatus CameraSetImageResolution(int hCamera, ref tSdkImageResolution pImageResolution)
    {
        int index = pImageResolution.iIndex;
        return Store(index >= 0 && index < Presets.Length, () => Camera.Resolution = Presets[index]);
    }
    public static CameraSdkStatus CameraGetAeState(int hCamera, ref uint pAeState)
    {
        pAeState = Camera.AeState;
        return Success;
    }
    public static CameraSdkStatus CameraSetAeState(int hCamera, uint bAeState)
    {
        return Store(bAeState <= 1, () => Camera.AeState = bAeState);
    }
    public static CameraSdkStatus CameraGetMediaType(int hCamera, ref int piMediaType)
    {
        piMediaType = Camera.MediaType;
        return Success;
    }
    public static CameraSdkStatus CameraSetMediaType(int hCamera, int iMediaType)
    {
        return Store(iMediaType >= 0 && iMediaType < MediaTypes.Length, () => Camera.MediaType = iMediaType);
    }
    public static CameraSdkStatus CameraSetRawStartBit(int hCamera, int iBit)
    {
        // -1 leaves the bits where the format puts them, the only placement the simulated sensor has
        return Store(iBit == -1, () => { });
    }
    public static CameraSdkStatus CameraSetConnectionStatusCallback(int hCamera, CAMERA_CONNECTION_STATUS_CALLBACK pCallBack, IntPtr pContext)
    {
        return Store(true, () =>
        {
            Camera.ConnectionStatus = pCallBack;
            Camera.Context = pContext;
        });
    }
    public static CameraSdkStatus CameraGetFrameRate(int hCamera, out int RateHZ)
    {
        RateHZ = Camera.FrameRate;
        return Success;
    }
    public static CameraSdkStatus CameraSetFrameRate(int hCamera, int RateHZ)
    {
        return Store(RateHZ >= 0, () => Camera.FrameRate = RateHZ);
    }
    public static CameraSdkStatus CameraGetExposureTimeRange(int hCamera, ref double pfMin, ref double pfMax, ref double pfStep)
    {
        pfMin = MinExposureTime;
        pfMax = MaxExposureTime;
        pfStep = 1;
        return Success;
    }
    public static CameraSdkStatus CameraGetExposureTime(int hCamera, ref double pfExposureTime)
    {
        pfExposureTime = Camera.ExposureTime;
        return Success;
    }
    public static CameraSdkStatus CameraSetExposureTime(int hCamera, double fExposureTime)
    {
        return Store(fExposureTime >= MinExposureTime && fExposureTime <= MaxExposureTime, () => Camera.ExposureTime = fExposureTime);
    }
    public static CameraSdkStatus CameraGetAnalogGainXRange(int hCamera, out float pfMin, out float pfMax, out float pfStep)
    {
        pfMin = MinGain;
        pfMax = MaxGain;
        pfStep = 0.125f;
        return Success;
    }
    public static CameraSdkStatus CameraGetAnalogGainX(int hCamera, out float pfGain)
    {
        pfGain = Camera.Gain;
        return Success;
    }
    public static CameraSdkStatus CameraSetAnalogGainX(int hCamera, float fGain)
    {
        return Store(fGain >= MinGain && fGain <= MaxGain, () => Camera.Gain = fGain);
    }
    public static CameraSdkStatus CameraGetTriggerMode(int hCamera, ref int piTriggerMode)
    {
        piTriggerMode = Camera.TriggerMode;
        return Success;
    }
    public static CameraSdkStatus CameraSetTriggerMode(int hCamera, int iModeSel)
    {
        return Store(iModeSel >= 0 && iModeSel <= 2, () => Camera.TriggerMode = iModeSel);
    }
    public static CameraSdkStatus CameraGetExtTrigSignalType(int hCamera, ref int piType)
    {
        piType = Camera.ExtTrigSignal;
        return Success;
    }
    public static CameraSdkStatus CameraSetExtTrigSignalType(int hCamera, int iType)
    {
        return Store(Enum.IsDefined(typeof(emExtTrigSignal), iType), () => Camera.ExtTrigSignal = iType);
    }
    public static CameraSdkStatus CameraGetHardwareMirror(int hCamera, int iDir, ref int pbEnable)
    {
        pbEnable = Camera.Mirror[iDir];
        return Success;
    }
    public static CameraSdkStatus CameraSetHardwareMirror(int hCamera, int iDir, int bEnable)
    {
        return Store((iDir == 0 || iDir == 1) && (bEnable == 0 || bEnable == 1), () => Camera.Mirror[iDir] = bEnable);
    }
    public static CameraSdkStatus CameraPlay(int hCamera)
    {
        return Store(true, () =>
        {
            Camera.Playing = true;
            Camera.NextFrame = DateTime.UtcNow + FramePeriod();
        });
    }
    public static CameraSdkStatus CameraPause(int hCamera)
    {
        return Store(true, () => Camera.Playing = false);
    }
    public static CameraSdkStatus CameraStop(int hCamera)
    {
        return CameraPause(hCamera);
    }
    public static CameraSdkStatus CameraClearBuffer(int hCamera)
    {
        lock (Sync)
        {
            while (Camera.Frames.Count > 0)
                Marshal.FreeHGlobal(Camera.Frames.Dequeue().Buffer);
        }
        return Success;
    }
    public static CameraSdkStatus CameraSoftTrigger(int hCamera)
    {
        return Store(true, () =>
        {
            if (Camera.Playing && Camera.TriggerMode == 1)
                Expose();
        });
    }
    /// <summary>
    /// Priority is ignored here and the oldest queued frame is always returned, whereas the SDK
    /// uses it to choose which buffered frame to hand back or drop.
    /// </summary>
    public static CameraSdkStatus CameraGetImageBufferPriority(int hCamera, out tSdkFrameHead pFrameInfo, out IntPtr pbyBuffer, uint wTimes, uint Priority)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(wTimes);
        lock (Sync)
        {
            while (Camera.Frames.Count == 0)
            {
                var now = DateTime.UtcNow;
                bool continuous = Camera.Playing && Camera.TriggerMode == 0;
                if (continuous && now >= Camera.NextFrame)
                {
                    Camera.NextFrame = now + FramePeriod();
                    Expose();
                }
                else if (now >= deadline)
                {
                    pFrameInfo = default;
                    pbyBuffer = IntPtr.Zero;
                    return CameraSdkStatus.CAMERA_STATUS_TIME_OUT;
                }
                else
                {
                    Monitor.Wait(Sync, (continuous && Camera.NextFrame < deadline ? Camera.NextFrame : deadline) - now);
                }
            }
            (pFrameInfo, pbyBuffer) = Camera.Frames.Dequeue();
        }
        return Success;
    }
    public static CameraSdkStatus CameraReleaseImageBuffer(int hCamera, IntPtr pbyBuffer)
    {
        Marshal.FreeHGlobal(pbyBuffer);
        return Success;
    }

    private static CameraSdkStatus Store(bool valid, Action store)
    {
        if (!valid)
            return CameraSdkStatus.CAMERA_STATUS_PARAMETER_INVALID;
        lock (Sync)
        {
            store();
            Monitor.PulseAll(Sync);
        }
        return Success;
    }
    private static TimeSpan FramePeriod()
    {
        double microseconds = Math.Max(Camera.ExposureTime, Camera.FrameRate > 0 ? 1e6 / Camera.FrameRate : 0);
        return TimeSpan.FromTicks((long)(microseconds * 10));
    }
    private static void Expose()
    {
        if (Camera.Frames.Count >= NumBuffers)
            return;
        int width = Camera.Resolution.iWidth, height = Camera.Resolution.iHeight;
        var mediaType = MediaTypes[Camera.MediaType];
        int pixelBytes = mediaType.Bits > 8 ? 2 : 1;
        var values = new byte[width * height * pixelBytes];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int sceneX = Camera.Mirror[0] == 1 ? width - 1 - x : x;
                int sceneY = Camera.Mirror[1] == 1 ? height - 1 - y : y;
                double level = (sceneX + sceneY + 2.0) / (width + height) * Camera.ExposureTime / 10 * Camera.Gain;
                int value = (int)Math.Min(level, (1 << mediaType.Bits) - 1);
                int i = (y * width + x) * pixelBytes;
                values[i] = (byte)value;
                if (pixelBytes == 2)
                    values[i + 1] = (byte)(value >> 8);
            }
        }
        IntPtr buffer = Marshal.AllocHGlobal(values.Length);
        Marshal.Copy(values, 0, buffer, values.Length);
        var head = new tSdkFrameHead { uiMediaType = (uint)mediaType.Format, uBytes = (uint)values.Length, iWidth = width, iHeight = height };
        Camera.Frames.Enqueue((head, buffer));
    }
}
