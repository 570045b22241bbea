/*
 * Drives a CalbeFenCamera end to end from the console. It attaches printing handlers to its three
 * events, opens it with an exposure time, and prints every readable parameter. It then grabs
 * freely for a quarter second and again under software trigger before closing. Frames and
 * parameter changes reach the console only through the handlers attached here.
 */
using Cameras;
using Cameras.CalbeFen;
using Cameras.CalbeFen.Entitys;
using Cameras.Parms;
using System;
using System.Threading;

namespace CalbeFenGrab
{
    class Program
    {
        static void Main(string[] args)
        {
            // Both constructor arguments are new and empty; the info object's Camera property
            // stays at its default.
            var camera = new CalbeFenCamera(new CalbeFenCameraInfo(), new FigSpecInf());
            // Handlers are attached before OpenCamera so that any event raised while opening or
            // setting parameters reaches them.
            camera.GrabedData += data => Console.WriteLine($"frame: {data.Samples} x {data.Bands}, {data.PixelFormat}, {data.Values.Length} bytes, {data.Milliseconds} ms");
            camera.ParamChanged += types => Console.WriteLine("changed: " + string.Join(", ", types));
            camera.ConnectionLost += () => Console.WriteLine("connection lost");

            // Camera.OpenCamera reads only Value from each parameter, so this asks for an exposure
            // time of 20000, and the max and min of 0 play no part.
            camera.OpenCamera(new ExposureTime(0, 0, 20000));
            // Each Show call binds by the getter's return type: ranges print min to max, sizes add
            // the step, and choices list the supported values.
            Show("frame rate", camera.GetAcquisitionFrameRate());
            Show("exposure time", camera.GetExposureTime());
            Show("exposure mode", camera.GetExposureMode());
            Show("gain", camera.GetGain());
            Show("pixel format", camera.GetPixelFormat());
            Show("samples", camera.GetSamples());
            Show("bands", camera.GetBands());
            foreach (var zone in camera.GetBandROI().Zones)
            {
                Console.WriteLine($"band zone {zone.Index}: enabled {zone.Enabled}, offset {zone.Offset.Value}, height {zone.Height.Value}");
            }
            Show("sample binning", camera.GetSampleBinning());
            Show("band binning", camera.GetBandBinning());
            Show("trigger mode", camera.GetTriggerMode());
            Show("trigger activation", camera.GetTriggerActivation());
            Show("sample direction", camera.GetSampleDirection());
            Show("band direction", camera.GetBandDirection());
            Show("digital shift", camera.GetDigitalShift());

            // The setters' bool results are ignored; both values are set while not grabbing.
            camera.SetGain(2);
            camera.SetAcquisitionFrameRate(20);
            camera.StartGrab();
            // The main thread only waits while frames arrive through GrabedData; if the rate of 20
            // is taken, 250 ms is about five frames.
            Thread.Sleep(250);
            camera.StopGrab();

            // Trigger mode is changed between StopGrab and StartGrab, and in this grab capture is
            // paced by three SoftwareTrigger calls 100 ms apart.
            camera.SetTriggerMode(EnumTriggerMode.Software);
            camera.StartGrab();
            for (int i = 0; i < 3; i++)
            {
                camera.SoftwareTrigger();
                Thread.Sleep(100);
            }
            camera.StopGrab();

            // the stand-in SDK's way to pull the camera's cable
            MvApi.Unplug();
            // CloseCamera is still called after the connection is gone.
            camera.CloseCamera();
        }
        /// <summary>
        /// Used for the float ranges: frame rate, exposure time, gain and digital shift.
        /// </summary>
        static void Show(string name, RangeParam param)
        {
            Console.WriteLine($"{name}: {param.Value} ({param.Min} .. {param.Max})");
        }
        static void Show(string name, SizeParam param)
        {
            Console.WriteLine($"{name}: {param.Value} ({param.Min} .. {param.Max}, step {param.Inc})");
        }
        /// <summary>
        /// T is inferred from the ChoiceParam subclass, for example EnumTriggerMode for
        /// TriggerMode.
        /// </summary>
        static void Show<T>(string name, ChoiceParam<T> param)
        {
            Console.WriteLine($"{name}: {param.Value} of {string.Join(", ", param.SupportValues)}");
        }
    }
}
