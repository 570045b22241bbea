/*
 * Moves frames from the camera SDK into managed memory through a 128-slot ring that two threads
 * share. The capture loop takes native image buffers from the SDK and stores them in the ring. The
 * callback loop copies each buffer into a byte array, hands the buffer back to the SDK and raises
 * GrabedData. The two loops coordinate only through captureOffset, callbackOffset and a monitor on
 * oLock, and ExitThread stops both. The file also converts between SDK enums and the library's
 * pixel format and trigger enums, and CheckStatus turns SDK failure codes into exceptions.
 */
using Cameras.CalbeFen.Entitys;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Cameras.CalbeFen
{
    public partial class CalbeFenCamera : Camera
    {
        /// <summary>
        /// SDK camera handle that CameraInit fills in OpenCamera; the per-camera MvApi calls all
        /// take it.
        /// </summary>
        private int handle;
        /// <summary>
        /// Most recent SDK status code. Many calls in both files overwrite it, so it only reflects
        /// the latest call.
        /// </summary>
        private CameraSdkStatus status;
        private CAMERA_SNAP_PROC CaptureCallback;
        /// <summary>
        /// Kept in a field so the delegate stays referenced for as long as native code holds it as
        /// the connection callback.
        /// </summary>
        private CAMERA_CONNECTION_STATUS_CALLBACK ConnectionCallback;
        /// <summary>
        /// Capability block read in OpenCamera. The media type list and resolution ranges used by
        /// later getters and setters come from it.
        /// </summary>
        private tSdkCameraCapbility tCameraCapability;
        private Thread CaptureThread, CallbackThread;
        /// <summary>
        /// Set to false by StartGrab and to true by StopGrab. Both loops poll it.
        /// </summary>
        private bool ExitThread;

        /// <summary>
        /// One captured frame: the SDK header (byte count, width, height, media type) and a pointer
        /// to an SDK-owned buffer that must be returned with CameraReleaseImageBuffer.
        /// </summary>
        private class FrameData
        {
            public tSdkFrameHead Head { get; set; }
            public IntPtr Value { get; set; }
        }

        /// <summary>
        /// Ring storage. One slot is always left empty so that a full ring can be told apart from
        /// an empty one, which means at most 127 frames wait at once.
        /// </summary>
        private FrameData[] frames = new FrameData[cacheQuantity];
        const int cacheQuantity = 128;
        /// <summary>
        /// Next slot the capture loop writes. Only the capture thread advances it.
        /// </summary>
        private int captureOffset;
        /// <summary>
        /// Next slot the callback loop reads. Only the callback thread advances it.
        /// </summary>
        private int callbackOffset;
        private object oLock = new object();

        private void CaptureThreadProc()
        {
            while (!ExitThread)
            {
                // Ring-full test: advancing would land on the reader's slot. For example,
                // captureOffset 127 and callbackOffset 0 gives 128 % 128 = 0, so the loop sleeps
                // and fetches nothing, leaving further frames with the SDK.
                if ((captureOffset + 1) % cacheQuantity == callbackOffset)
                {
                    Thread.Sleep(1);
                }
                else if (MvApi.CameraGetImageBufferPriority(handle, out var head, out var value, 5000, 0) == CameraSdkStatus.CAMERA_STATUS_SUCCESS)
                {
                    // The fetch above is given a 5000 timeout; a failed fetch is ignored and the
                    // loop re-checks ExitThread. The slot is filled before captureOffset moves, so
                    // the reader never reaches an unwritten slot.
                    frames[captureOffset] = new FrameData
                    {
                        Head = head,
                        Value = value
                    };
                    // Wraps around, so slot 127 is followed by slot 0.
                    captureOffset = (captureOffset + 1) % cacheQuantity;
                    // Pulse needs the lock held. It wakes a callback thread parked in
                    // Monitor.Wait.
                    lock (oLock)
                    {
                        Monitor.Pulse(oLock);
                    }
                }
            }
        }
        /// <summary>
        /// Consumer loop: drains the ring in order, copies each frame and raises GrabedData. After
        /// ExitThread is set it keeps going until it sees an empty ring.
        /// </summary>
        private void CallbackThreadProc()
        {
            int r = 0;
            while (!ExitThread || r != 0)
            {
                // Only zero versus nonzero matters here. After a wrap r can be negative, for
                // example capture 2 and callback 126 gives -124.
                r = captureOffset - callbackOffset;
                if (r == 0)
                {
                    // 等待Capture线程提醒
                    lock (oLock)
                    {
                        // The wait is bounded at 100 so the exit flag is re-read, and a pulse sent
                        // before this Wait began cannot stall the loop for good.
                        Monitor.Wait(oLock, 100);
                    }
                }
                else
                {
                    try
                    {
                        FrameData frameData = frames[callbackOffset];
                        // The header's uBytes gives the frame size in bytes, and the array is
                        // sized to it.
                        byte[] value = new byte[(int)frameData.Head.uBytes];
                        unsafe
                        {
                            fixed (byte* pointer = value)
                            {
                                // The native data is copied while the buffer still belongs to this
                                // code; after release the SDK may reuse it.
                                System.Buffer.MemoryCopy(frameData.Value.ToPointer(), pointer, value.Length, value.Length);
                            }
                        }
                        // The buffer goes back to the SDK before the event runs, so handlers only
                        // ever touch the managed copy.
                        MvApi.CameraReleaseImageBuffer(handle, frameData.Value);
                        // Width is reported as Samples and height as Bands. GrabTime comes from
                        // the base class.
                        GrabedData?.Invoke(new GrabData
                        {
                            Samples = frameData.Head.iWidth,
                            Bands = frameData.Head.iHeight,
                            PixelFormat = CastPixelFormat(frameData.Head.uiMediaType),
                            Values = value,
                            Milliseconds = GrabTime
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failing frame is only logged. The finally block still advances the
                        // read slot, so one bad frame does not stall the ring.
                        Console.WriteLine("Error during frame processing: " + ex.Message);
                    }
                    finally
                    {
                        callbackOffset = (callbackOffset + 1) % cacheQuantity;
                    }
                }
            }
        }
        /// <summary>
        /// Every connection status message raises ConnectionLost, whatever MSG and uParam hold.
        /// </summary>
        private void ConnectionStatusCallback(int hCamera, uint MSG, uint uParam, IntPtr pContext)
        {
            ConnectionLost?.Invoke();
        }
        /// <summary>
        /// Reads the capability's media type descriptors, iMediaTypdeDesc of them, into a managed
        /// array. The order of that array is the SDK's media type index.
        /// </summary>
        private tSdkMediaType[] GetTSdkMediaTypes(tSdkCameraCapbility cameraCapbility)
        {
            return PtrToStructureArray<tSdkMediaType>(cameraCapbility.pMediaTypeDesc, cameraCapbility.iMediaTypdeDesc);
        }
        /// <summary>
        /// Reads arrayLength structs laid out back to back. With a struct size of 8, item 3 is read
        /// from ptr + 24. A length of 0 gives an empty array.
        /// </summary>
        private T[] PtrToStructureArray<T>(IntPtr ptr, int arrayLength) where T : struct
        {
            T[] array = new T[arrayLength];
            for (int i = 0; i < arrayLength; i++)
            {
                IntPtr item = IntPtr.Add(ptr, i * Marshal.SizeOf(typeof(T)));
                array[i] = Marshal.PtrToStructure<T>(item);
            }
            return array;
        }
        /// <summary>
        /// Only the five mono formats are mapped. Any other SDK format gives null (default of the
        /// nullable).
        /// </summary>
        private EnumPixelFormat? CastPixelFormat(emImageFormat imageFormat)
        {
            switch (imageFormat)
            {
                case emImageFormat.CAMERA_MEDIA_TYPE_MONO8:
                    return EnumPixelFormat.Mono8;
                case emImageFormat.CAMERA_MEDIA_TYPE_MONO10:
                    return EnumPixelFormat.Mono10;
                case emImageFormat.CAMERA_MEDIA_TYPE_MONO12:
                    return EnumPixelFormat.Mono12;
                case emImageFormat.CAMERA_MEDIA_TYPE_MONO14:
                    return EnumPixelFormat.Mono14;
                case emImageFormat.CAMERA_MEDIA_TYPE_MONO16:
                    return EnumPixelFormat.Mono16;
                default:
                    break;
            }
            return default;
        }
        /// <summary>
        /// SDK media types that have no mapping are reported as Mono8.
        /// </summary>
        private EnumPixelFormat CastPixelFormat(uint iMediaType)
        { 
            var imageFormat = (emImageFormat)iMediaType;
            return CastPixelFormat(imageFormat).GetValueOrDefault(EnumPixelFormat.Mono8);
        }
        /// <summary>
        /// Unmapped types are dropped, so the result can be shorter than the SDK list and its
        /// positions may not match SDK media type indexes.
        /// </summary>
        private List<EnumPixelFormat> CastPixelFormat(List<uint> iMediaTypes)
        {
            var pixelFormats = new List<EnumPixelFormat>();
            foreach(uint iMediaType in iMediaTypes)                
            {
                var imageFormat = (emImageFormat)iMediaType;
                var pixelFormat = CastPixelFormat(imageFormat);
                if(pixelFormat != null)
                    pixelFormats.Add(pixelFormat.Value);
            }
            return pixelFormats;
        }
        /// <summary>
        /// Inverse of the mono mapping. Any other pixel format throws NotImplementedException.
        /// </summary>
        private emImageFormat CastImageFormat(EnumPixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case EnumPixelFormat.Mono8:
                    return emImageFormat.CAMERA_MEDIA_TYPE_MONO8;
                case EnumPixelFormat.Mono10:
                    return emImageFormat.CAMERA_MEDIA_TYPE_MONO10;
                case EnumPixelFormat.Mono12:
                    return emImageFormat.CAMERA_MEDIA_TYPE_MONO12;
                case EnumPixelFormat.Mono14:
                    return emImageFormat.CAMERA_MEDIA_TYPE_MONO14;
                case EnumPixelFormat.Mono16:
                    return emImageFormat.CAMERA_MEDIA_TYPE_MONO16;
                default:
                    break;
            }
            throw new NotImplementedException();
        }
        /// <summary>
        /// Maps the SDK trigger mode codes 0, 1 and 2. Any other code throws.
        /// </summary>
        private EnumTriggerMode CastTriggerMode(int value)
        {
            switch (value)
            {
                case 0:///**< 连续采集模式 */
                    return EnumTriggerMode.Off;
                case 1:///**< 软件触发模式 */
                    return EnumTriggerMode.Software;
                case 2:///**< 硬件触发模式 */
                    return EnumTriggerMode.External;
                default:
                    break;
            }
            throw new NotImplementedException();
        }
        /// <summary>
        /// Inverse of CastTriggerMode, giving the integer the SDK expects.
        /// </summary>
        private int CastTriggerModeToInt(EnumTriggerMode value)
        {
            switch (value)
            {
                case EnumTriggerMode.Off:
                    return 0;
                case EnumTriggerMode.Software:
                    return 1;
                case EnumTriggerMode.External:
                    return 2;
                default:
                    break;
            }
            throw new NotImplementedException();
        }
        /// <summary>
        /// Maps the four external trigger signal types. Any other value throws
        /// NotImplementedException.
        /// </summary>
        private EnumTriggerActivation CastTriggerActivation(emExtTrigSignal emExtTrigSignal)
        {
            switch (emExtTrigSignal)
            {
                case emExtTrigSignal.EXT_TRIG_LEADING_EDGE:
                    return EnumTriggerActivation.RisingEdge;
                case emExtTrigSignal.EXT_TRIG_TRAILING_EDGE:
                    return EnumTriggerActivation.FallingEdge;
                case emExtTrigSignal.EXT_TRIG_HIGH_LEVEL:
                    return EnumTriggerActivation.LevelHigh;
                case emExtTrigSignal.EXT_TRIG_LOW_LEVEL:
                    return EnumTriggerActivation.LevelLow;
                default:
                    break;
            }
            throw new NotImplementedException();
        }
        /// <summary>
        /// Inverse of CastTriggerActivation, used when writing the trigger signal type.
        /// </summary>
        private emExtTrigSignal CastExtTrigSignal(EnumTriggerActivation activation)
        {
            switch (activation)
            {
                case EnumTriggerActivation.RisingEdge:
                    return emExtTrigSignal.EXT_TRIG_LEADING_EDGE;
                case EnumTriggerActivation.FallingEdge:
                    return emExtTrigSignal.EXT_TRIG_TRAILING_EDGE;
                case EnumTriggerActivation.LevelHigh:
                    return emExtTrigSignal.EXT_TRIG_HIGH_LEVEL;
                case EnumTriggerActivation.LevelLow:
                    return emExtTrigSignal.EXT_TRIG_LOW_LEVEL;
                default:
                    break;
            }
            throw new NotImplementedException();
        }
        /// <summary>
        /// A fixed list; the camera is not queried.
        /// </summary>
        private List<EnumTriggerMode> GetSupportTriggerMode()
        {
            var lst = new List<EnumTriggerMode>();
            lst.Add(EnumTriggerMode.Off);
            lst.Add(EnumTriggerMode.Software);
            lst.Add(EnumTriggerMode.External);
            return lst;
        }
        /// <summary>
        /// Throws a plain Exception whose message is the status name. The Set methods that use try
        /// catch it and return false.
        /// </summary>
        private void CheckStatus(CameraSdkStatus status)
        {
            if (status != CameraSdkStatus.CAMERA_STATUS_SUCCESS)
                throw new Exception(status.ToString());
        }
        /// <summary>
        /// Expands packed 12-bit pixels (two pixels in three bytes) into two bytes per pixel, high
        /// byte first. For bytes AB CD EF, pixel 0 gives 0A BC and pixel 1 gives 0D EF. An odd
        /// pixelCount needs an extra input byte: 3 pixels read bytes 0 to 4.
        /// </summary>
        private byte[] UnpackMono12Packed(byte[] buf, int pixelCount)
        {            
            byte[] buf2 = new byte[pixelCount * 2];
            for (int i = 0; i < pixelCount; i++)
            {
                if (i % 2 == 0)
                {
                    buf2[i * 2] = (byte)(buf[i * 3 / 2] >> 4);
                    buf2[i * 2 + 1] = (byte)(((buf[i * 3 / 2] & 0xf) << 4) + ((buf[i * 3 / 2 + 1] & 0xf0) >> 4));
                }
                else
                {
                    buf2[i * 2] = (byte)(buf[i * 3 / 2] & 0xf);
                    buf2[i * 2 + 1] = buf[i * 3 / 2 + 1];
                }
            }           
            return buf2;
        }
    }
}
