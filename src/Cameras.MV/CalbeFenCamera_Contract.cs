/*
 * Implements the Camera contract on the SDK: open, start and stop grabbing, close, and parameter
 * getters and setters. OpenCamera must run first, because it sets handle and reads the capability
 * block that the getters and pixel-format code rely on. StartGrab resets the ring and starts the
 * two threads, and StopGrab sets ExitThread and joins them. Getters throw through CheckStatus when
 * an SDK call fails. Setters report success as a bool and raise ParamChanged only on success and
 * only while SyncParamChanged is set.
 */
using Cameras.CalbeFen.Entitys;
using Cameras.CalbeFen;
using Cameras.Parms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cameras.CalbeFen
{
    public partial class CalbeFenCamera
    {
        /// <summary>
        /// Holds the info passed to the constructor when it is a CalbeFenCameraInfo; otherwise the
        /// as-cast leaves it null and OpenCamera fails on senser.Camera.
        /// </summary>
        Entitys.CalbeFenCameraInfo senser;
        public CalbeFenCamera(ICameraInfo senser, FigSpecInf inf) : base(senser, inf)
        {
            this.senser = senser as Entitys.CalbeFenCameraInfo;
        }
        public override event GrabedDataEvent GrabedData;
        public override event ConnectionLostEvent ConnectionLost;
        public override event ParamChangedEvent ParamChanged;
        public override void OpenCamera(params IBaseParam[] param)
        {
            var devInfo = senser.Camera;
            // Sets the SDK option before init to 127, the most frames the 128-slot ring can hold
            // at once.
            MvApi.CameraSetSysOption("NumBuffers", 127.ToString());
            bool isOpened;
            // Init only runs when the device is not already open; otherwise handle keeps whatever
            // value it already had.
            status = MvApi.CameraIsOpened(ref devInfo, out isOpened);
            CheckStatus(status);
            if (!isOpened)
            {
                status = MvApi.CameraInit(ref devInfo, -1, -1, ref handle);
                CheckStatus(status);
            }
            // The capability block fetched here backs GetTSdkMediaTypes and the resolution ranges
            // used later.
            status = MvApi.CameraGetCapability(handle, out tCameraCapability);
            CheckStatus(status);
            //switch windows camera resolution
            tSdkImageResolution resolution;
            status = MvApi.CameraGetImageResolution(handle, out resolution);
            CheckStatus(status);
            // If a preset other than index 0 is active, resolution preset 0 is selected.
            if(resolution.iIndex>0)
            {
                resolution.iIndex = 0;
                status = MvApi.CameraSetImageResolution(handle, ref resolution);
            }            
            status = MvApi.CameraSetAeState(handle, 0);//manual
            // Mono12 is the default format. Its position in the camera's media type list is the
            // index the SDK takes. If the camera lacks it, FindIndex yields -1 and that value is
            // passed on.
            var mediaType = CastImageFormat(EnumPixelFormat.Mono12);
            var mediaTypes = GetTSdkMediaTypes(tCameraCapability).Select(v => v.iMediaType).ToList();
            var piMediaType = mediaTypes.FindIndex(v => v == (uint)mediaType);
            status = MvApi.CameraSetMediaType(handle, piMediaType);
            status = MvApi.CameraSetRawStartBit(handle, -1);
            CheckStatus(status);
            // Registers the connection callback, and the assignment also keeps the delegate
            // referenced in ConnectionCallback.
            status = MvApi.CameraSetConnectionStatusCallback(handle, ConnectionCallback = new CAMERA_CONNECTION_STATUS_CALLBACK(ConnectionStatusCallback), IntPtr.Zero);
            CheckStatus(status);
            // The base class is told the camera is open only after every SDK step above has passed
            // its checks.
            base.OpenCamera(param);
        }
        /// <summary>
        /// Clears the offsets and the frame array so no stale slots survive from an earlier grab,
        /// then clears the SDK buffer and starts streaming. The consumer thread starts before the
        /// producer.
        /// </summary>
        public override void StartGrab()
        {
            captureOffset = callbackOffset = 0;
            frames = new FrameData[cacheQuantity];
            ExitThread = false;
            MvApi.CameraClearBuffer(handle);            
            var status = MvApi.CameraPlay(handle);
            CheckStatus(status);
            CallbackThread = new Thread(CallbackThreadProc)
            {
                Priority = ThreadPriority.Highest
            };
            CallbackThread.Start();
            CaptureThread = new Thread(CaptureThreadProc)
            {
                Priority = ThreadPriority.Highest
            };
            CaptureThread.Start();
            base.StartGrab();
        }
        /// <summary>
        /// Sets the exit flag, then joins the callback thread and then the capture thread. The
        /// capture thread can be blocked in its fetch until that call returns. Streaming is paused
        /// only after both threads have stopped.
        /// </summary>
        public override void StopGrab()
        {
            ExitThread = true;
            CallbackThread.Join();
            CaptureThread.Join();
            status = MvApi.CameraPause(handle);
            CheckStatus(status);
            base.StopGrab();
        }
        /// <summary>
        /// Does nothing when the camera is not open. Grabbing is stopped first so neither thread is
        /// still using handle when it is uninitialised.
        /// </summary>
        public override void CloseCamera()
        {
            if (!IsOpen) return;
            if (IsGrab) StopGrab();
            status = MvApi.CameraStop(handle);
            CheckStatus(status);
            status = MvApi.CameraUnInit(handle);
            CheckStatus(status);
            base.CloseCamera();
        }
        /// <summary>
        /// The upper bound is 1e6 divided by the exposure time, so an exposure of 2000 gives 500. A
        /// stored rate of 0 is reported as that maximum; other rates are capped at it. An exposure
        /// of 0 makes the bound infinite.
        /// </summary>
        public override AcquisitionFrameRate GetAcquisitionFrameRate()
        {
            int setRate;
            status = MvApi.CameraGetFrameRate(handle, out setRate);
            CheckStatus(status);
            double exposureTime = 0;
            status = MvApi.CameraGetExposureTime(handle, ref exposureTime);
            CheckStatus(status);
            float min = 6;
            float max = (float)(1e6 / exposureTime);
            float currentValue = setRate == 0 ? max : Math.Min(setRate, max);
            return new AcquisitionFrameRate(max, min, currentValue);
        }
        /// <summary>
        /// Only an AE state of 1 counts as Continuous; any other value is reported as Off.
        /// </summary>
        public override ExposureMode GetExposureMode()
        {
            uint autoExposure = 0;
            status = MvApi.CameraGetAeState(handle, ref autoExposure);
            CheckStatus(status);
            var isAutoExposure = autoExposure == 1;
            var lst = new List<EnumExposureMode>();
            lst.Add(EnumExposureMode.Off);
            lst.Add(EnumExposureMode.Continuous);
            var exposureAuto = isAutoExposure ? EnumExposureMode.Continuous : EnumExposureMode.Off;
            return new ExposureMode(lst, exposureAuto);
        }
        /// <summary>
        /// Reads the exposure range and the current exposure from the SDK. ExposureTime takes them
        /// as max, min, current.
        /// </summary>
        public override ExposureTime GetExposureTime()
        {
            double max = 0;
            double min = 0;
            double step = 0;
            status = MvApi.CameraGetExposureTimeRange(handle, ref min, ref max, ref step);
            CheckStatus(status);
            double currentValue = 0;
            status = MvApi.CameraGetExposureTime(handle, ref currentValue);
            return new ExposureTime((float)max, (float)min, (float)currentValue);
        }
        /// <summary>
        /// Reads the analog gain range and the current gain. Gain takes them as max, min, current.
        /// </summary>
        public override Gain GetGain()
        {
            MvApi.CameraGetAnalogGainXRange(handle, out float min, out float max, out float step);
            status = MvApi.CameraGetAnalogGainX(handle, out var currentValue);
            CheckStatus(status);
            return new Gain(max, min, currentValue);
        }
        /// <summary>
        /// iMediaTypeIndex indexes the SDK's media type list, not the filtered pixelFormats list,
        /// because the filtered list can be shorter.
        /// </summary>
        public override PixelFormat GetPixelFormat()
        {
            var imageFormats = GetTSdkMediaTypes(tCameraCapability);
            var pixelFormats = CastPixelFormat(imageFormats.Select(v => v.iMediaType).ToList());
            var iMediaTypeIndex = 0;
            status = MvApi.CameraGetMediaType(handle, ref iMediaTypeIndex);
            CheckStatus(status);
            var pixelFormat = CastPixelFormat(imageFormats[iMediaTypeIndex].iMediaType);
            return new PixelFormat(pixelFormats, pixelFormat);
        }
        /// <summary>
        /// Binning is fixed at BIN1; the camera is not queried.
        /// </summary>
        public override SampleBinning GetSampleBinning()
        {
            var lst = new List<EnumBinning>() { EnumBinning.BIN1 };
            var value = EnumBinning.BIN1;
            return new SampleBinning(lst, value);
        }
        /// <summary>
        /// The width range comes from the capability block and the current width from the active
        /// resolution.
        /// </summary>
        public override Samples GetSamples()
        {
            tSdkImageResolution tSdkImageResolution;
            status = MvApi.CameraGetImageResolution(handle, out tSdkImageResolution);
            CheckStatus(status);
            var max = (uint)tCameraCapability.sResolutionRange.iWidthMax;
            var min = (uint)tCameraCapability.sResolutionRange.iWidthMin;
            var value = (uint)tSdkImageResolution.iWidth;
            return new Samples(1, max, min, value);
        }
        public override BandBinning GetBandBinning()
        {
            var lst = new List<EnumBinning>() { EnumBinning.BIN1 };
            var value = EnumBinning.BIN1;
            return new BandBinning(lst, value);
        }
        /// <summary>
        /// The height range comes from the capability block and the current height from the active
        /// resolution.
        /// </summary>
        public override Bands GetBands()
        {
            tSdkImageResolution tSdkImageResolution;
            status = MvApi.CameraGetImageResolution(handle, out tSdkImageResolution);
            CheckStatus(status);
            var max = (uint)tCameraCapability.sResolutionRange.iHeightMax;
            var min = (uint)tCameraCapability.sResolutionRange.iHeightMin;
            var value = (uint)tSdkImageResolution.iHeight;
            return new Bands(16, max, min, value);
        }
        /// <summary>
        /// Builds one band zone over the full sensor height. The zone is flagged when the FOV
        /// height differs from the full height. Offset spans 0 to full height and height spans
        /// cacheQuantity (128) to full height, both with an inc of 16.
        /// </summary>
        public override BandROI GetBandROI()
        {            
            var fullHeight = tCameraCapability.sResolutionRange.iHeightMax;
            var height = cacheQuantity;
            var inc = 16;
            tSdkImageResolution tSdkImageResolution;
            status = MvApi.CameraGetImageResolution(handle, out tSdkImageResolution);
            CheckStatus(status);
            var offset = tSdkImageResolution.iVOffsetFOV;
            var value = tSdkImageResolution.iHeightFOV;
            var lstZones = new List<BandZone>() {
                new BandZone(0,fullHeight!=value,new Integer(fullHeight,0,     inc,offset),new Integer(fullHeight,height,inc,value))};
            return new BandROI(lstZones);
        }
        /// <summary>
        /// The supported list is built from every emExtTrigSignal member, so any member outside the
        /// four mapped ones would make this throw. The same holds for the current value.
        /// </summary>
        public override TriggerActivation GetTriggerActivation()
        {
            int currentValue = 0;
            status = MvApi.CameraGetExtTrigSignalType(handle, ref currentValue);
            CheckStatus(status);
            var  value= (emExtTrigSignal)currentValue;
            var supportValues = Enum.GetValues(typeof(emExtTrigSignal))
                .Cast<emExtTrigSignal>().Select(v => CastTriggerActivation(v)).ToList();
            var triggerActivation = CastTriggerActivation(value);
            return new TriggerActivation(supportValues, triggerActivation);
        }
        /// <summary>
        /// A trigger mode code outside 0 to 2 makes CastTriggerMode throw.
        /// </summary>
        public override TriggerMode GetTriggerMode()
        {
            int currentTriggerMode = 0;
            status=MvApi.CameraGetTriggerMode(handle, ref currentTriggerMode);
            CheckStatus(status);
            return new TriggerMode(GetSupportTriggerMode(), CastTriggerMode(currentTriggerMode));
        }
        /// <summary>
        /// Clamps the request between 6 and 1e6 divided by the exposure, then truncates it to int.
        /// With an exposure of 10000, a request of 200 becomes 100 and a request of 2 becomes 6.
        /// Any exception gives false.
        /// </summary>
        public override bool SetAcquisitionFrameRate(float frameRate)
        {
            try
            {
                double exposureTime = 0;
                status = MvApi.CameraGetExposureTime(handle, ref exposureTime);
                CheckStatus(status);
                float max = (float)(1e6 / exposureTime);
                float min = 6;
                status = MvApi.CameraSetFrameRate(handle, (int)Math.Max(Math.Min(frameRate, max), min));
                CheckStatus(status);
                if (status == CameraSdkStatus.CAMERA_STATUS_SUCCESS && SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.AcquisitionFrameRate);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Only Off and Continuous are accepted. Other modes throw inside the try and return false.
        /// </summary>
        public override bool SetExposureMode(EnumExposureMode exposureAuto)
        {
            try
            {
                uint autoExposure=0;
                switch (exposureAuto)
                {
                    case EnumExposureMode.Off:
                        autoExposure = 0;
                        break;
                    case EnumExposureMode.Continuous:
                        autoExposure = 1;
                        break;
                    default:
                        throw new NotImplementedException();
                }
                status=MvApi.CameraSetAeState(handle, autoExposure);
                if (status == CameraSdkStatus.CAMERA_STATUS_SUCCESS && SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.ExposureMode);
                }
                return status == CameraSdkStatus.CAMERA_STATUS_SUCCESS;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Also announces AcquisitionFrameRate, because the frame-rate bound is derived from the
        /// exposure.
        /// </summary>
        public override bool SetExposureTime(float exposureTime)
        {
            try
            {
                status = MvApi.CameraSetExposureTime(handle, exposureTime);

                if (status == CameraSdkStatus.CAMERA_STATUS_SUCCESS && SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate);
                }
                return status == CameraSdkStatus.CAMERA_STATUS_SUCCESS;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Sets the analog gain and announces Gain when the SDK reports success.
        /// </summary>
        public override bool SetGain(float gain)
        {
            try
            {
                 status= MvApi.CameraSetAnalogGainX(handle, gain);        
                 if (status == CameraSdkStatus.CAMERA_STATUS_SUCCESS&&SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.Gain);
                }
                return status == CameraSdkStatus.CAMERA_STATUS_SUCCESS;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// A format with no SDK mapping throws and returns false. A format the camera lacks gives
        /// index -1, which is passed to the SDK.
        /// </summary>
        public override bool SetPixelFormat(EnumPixelFormat pixelFormat)
        {
            try
            {
                var mediaType = CastImageFormat(pixelFormat);
                var mediaTypes = GetTSdkMediaTypes(tCameraCapability).Select(v => v.iMediaType).ToList();
                var piMediaType = mediaTypes.FindIndex(v => v == (uint)mediaType);
                status = MvApi.CameraSetMediaType(handle, piMediaType);
                if (status == CameraSdkStatus.CAMERA_STATUS_SUCCESS && SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.PixelFormat, EnumParamType.AcquisitionFrameRate);
                }
                return status == CameraSdkStatus.CAMERA_STATUS_SUCCESS;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The SDK value comes from CastExtTrigSignal; an unmapped activation throws inside the try
        /// and gives false.
        /// </summary>
        public override bool SetTriggerActivation(EnumTriggerActivation triggerActivation)
        {
            try
            {
                status = MvApi.CameraSetExtTrigSignalType(handle, (int)CastExtTrigSignal(triggerActivation));
                if (status == CameraSdkStatus.CAMERA_STATUS_SUCCESS && SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.TriggerActivation);
                }
                return status == CameraSdkStatus.CAMERA_STATUS_SUCCESS;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Converts the mode to its SDK code, 0 to 2, before writing it.
        /// </summary>
        public override bool SetTriggerMode(EnumTriggerMode triggerMode)
        {
            try
            {
                status=MvApi.CameraSetTriggerMode(handle, CastTriggerModeToInt(triggerMode));
                if (status == CameraSdkStatus.CAMERA_STATUS_SUCCESS && SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.TriggerMode);
                }
                return status == CameraSdkStatus.CAMERA_STATUS_SUCCESS;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Mirror axis 0 is the sample direction. A mirror flag of 1 reads as ConterClockwise and
        /// anything else as Clockwise.
        /// </summary>
        public override SampleDirection GetSampleDirection()
        {
            int pbMirror = 0;
            status = MvApi.CameraGetHardwareMirror(handle, 0, ref pbMirror);
            CheckStatus(status);
            EnumDirection value = pbMirror == 1 ? EnumDirection.ConterClockwise : EnumDirection.Clockwise;            
            return new SampleDirection(new List<EnumDirection>() { EnumDirection.Clockwise, EnumDirection.ConterClockwise }, value);
        }
        /// <summary>
        /// There is no try here, unlike most setters. The result is just whether the SDK call
        /// succeeded.
        /// </summary>
        public override bool SetSampleDirection(EnumDirection direction)
        {
            int bMirror = direction == EnumDirection.ConterClockwise ? 1 : 0;
            status = MvApi.CameraSetHardwareMirror(handle, 0, bMirror);
            if (status == CameraSdkStatus.CAMERA_STATUS_SUCCESS && SyncParamChanged)
            {
                ParamChanged?.Invoke(EnumParamType.SampleDirection);
            }
            return status == CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        /// <summary>
        /// Mirror axis 1 is the band direction, with the same mapping of 1 to ConterClockwise.
        /// </summary>
        public override BandDirection GetBandDirection()
        {
            int pbMirror = 0;
            status = MvApi.CameraGetHardwareMirror(handle, 1, ref pbMirror);
            CheckStatus(status);
            EnumDirection value = pbMirror == 1 ? EnumDirection.ConterClockwise : EnumDirection.Clockwise;
            return new BandDirection(new List<EnumDirection>() { EnumDirection.Clockwise, EnumDirection.ConterClockwise }, value);
        }

        /// <summary>
        /// On success it announces BandBinning as well as BandDirection.
        /// </summary>
        public override bool SetBandDirection(EnumDirection direction)
        {
            int bMirror = direction == EnumDirection.ConterClockwise ? 1 : 0;
            status = MvApi.CameraSetHardwareMirror(handle, 1, bMirror);
            if (status == CameraSdkStatus.CAMERA_STATUS_SUCCESS && SyncParamChanged)
            {
                ParamChanged?.Invoke(EnumParamType.BandBinning, EnumParamType.BandDirection);
            }
            return status == CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }

        /// <summary>
        /// Fires a software trigger. Any exception gives false.
        /// </summary>
        public override bool SoftwareTrigger()
        {
            try
            {
                status = MvApi.CameraSoftTrigger(handle);
                return status == CameraSdkStatus.CAMERA_STATUS_SUCCESS;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Digital shift is fixed at zero; the camera is not queried.
        /// </summary>
        public override DigitalShift GetDigitalShift()
        {
            return new DigitalShift(0, 0, 0);
        }
        /// <summary>
        /// Nothing is sent to the camera. The method always returns true and still raises
        /// ParamChanged when syncing is on.
        /// </summary>
        public override bool SetDigitalShift(float digitalShift)
        {
            if (SyncParamChanged)
            {
                ParamChanged?.Invoke(EnumParamType.DigitalShift);
            }
            return true;
        }
    }
}
