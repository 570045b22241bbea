/*
 * Defines the base every camera driver extends. It stores the info objects and tracks open and
 * grab state. A stopwatch runs from StartGrab so subclasses can read elapsed grab time. Subclasses
 * supply the events and each parameter's getter and setter. OpenCamera routes the passed
 * parameters through those setters.
 */
using Cameras.Parms;
using System.Diagnostics;

namespace Cameras
{
    public abstract class Camera
    {
        /// <summary>
        /// Restarted by StartGrab and reset by StopGrab, so GrabTime counts from the latest grab
        /// start and reads 0 while stopped.
        /// </summary>
        private readonly Stopwatch grabWatch = new Stopwatch();

        public Camera(ICameraInfo cameraInfo, FigSpecInf figSpecInf)
        {
            CameraInfo = cameraInfo;
            FigSpecInf = figSpecInf;
        }
        /// <summary>
        /// Both info objects are fixed at construction and exposed as given.
        /// </summary>
        public ICameraInfo CameraInfo { get; }
        public FigSpecInf FigSpecInf { get; }
        /// <summary>
        /// The setters are private, so only the base Open, Close, StartGrab and StopGrab change
        /// these flags; an override that skips the base call leaves them unchanged.
        /// </summary>
        public bool IsOpen { get; private set; }
        public bool IsGrab { get; private set; }
        public bool SyncParamChanged { get; set; } = true;
        protected long GrabTime => grabWatch.ElapsedMilliseconds;

        public abstract event GrabedDataEvent GrabedData;
        public abstract event ConnectionLostEvent ConnectionLost;
        public abstract event ParamChangedEvent ParamChanged;

        /// <summary>
        /// Applies parameters in the order given, using only each one's Value, and only then sets
        /// IsOpen, so the setters run while IsOpen is still false. Types without a case, such as
        /// Samples, Bands, the binnings or BandROI, are skipped silently, and setter results are
        /// ignored. With no arguments it only marks the camera open.
        /// </summary>
        public virtual void OpenCamera(params IBaseParam[] param)
        {
            foreach (var p in param)
            {
                switch (p)
                {
                    case AcquisitionFrameRate v: SetAcquisitionFrameRate(v.Value); break;
                    case ExposureTime v: SetExposureTime(v.Value); break;
                    case ExposureMode v: SetExposureMode(v.Value); break;
                    case Gain v: SetGain(v.Value); break;
                    case PixelFormat v: SetPixelFormat(v.Value); break;
                    case TriggerMode v: SetTriggerMode(v.Value); break;
                    case TriggerActivation v: SetTriggerActivation(v.Value); break;
                    case SampleDirection v: SetSampleDirection(v.Value); break;
                    case BandDirection v: SetBandDirection(v.Value); break;
                    case DigitalShift v: SetDigitalShift(v.Value); break;
                }
            }
            IsOpen = true;
        }
        public virtual void CloseCamera()
        {
            IsOpen = false;
        }
        public virtual void StartGrab()
        {
            grabWatch.Restart();
            IsGrab = true;
        }
        public virtual void StopGrab()
        {
            // Reset stops and zeroes the watch, so GrabTime reads 0 until the next StartGrab
            // restarts it.
            grabWatch.Reset();
            IsGrab = false;
        }

        /// <summary>
        /// Getters return objects holding the current value with its limits or choices, and setters
        /// report success as bool. Samples, bands, the binnings and the band ROI have getters only.
        /// </summary>
        public abstract AcquisitionFrameRate GetAcquisitionFrameRate();
        public abstract bool SetAcquisitionFrameRate(float frameRate);
        public abstract ExposureTime GetExposureTime();
        public abstract bool SetExposureTime(float exposureTime);
        public abstract ExposureMode GetExposureMode();
        public abstract bool SetExposureMode(EnumExposureMode exposureAuto);
        public abstract Gain GetGain();
        public abstract bool SetGain(float gain);
        public abstract PixelFormat GetPixelFormat();
        public abstract bool SetPixelFormat(EnumPixelFormat pixelFormat);
        public abstract TriggerMode GetTriggerMode();
        public abstract bool SetTriggerMode(EnumTriggerMode triggerMode);
        public abstract TriggerActivation GetTriggerActivation();
        public abstract bool SetTriggerActivation(EnumTriggerActivation triggerActivation);
        public abstract bool SoftwareTrigger();
        public abstract SampleDirection GetSampleDirection();
        public abstract bool SetSampleDirection(EnumDirection direction);
        public abstract BandDirection GetBandDirection();
        public abstract bool SetBandDirection(EnumDirection direction);
        public abstract DigitalShift GetDigitalShift();
        public abstract bool SetDigitalShift(float digitalShift);
        public abstract Samples GetSamples();
        public abstract SampleBinning GetSampleBinning();
        public abstract Bands GetBands();
        public abstract BandBinning GetBandBinning();
        public abstract BandROI GetBandROI();
    }
}
