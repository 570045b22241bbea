/*
 * Drives CalbeFenCamera against the in-memory MvApi simulation: each test opens the camera, calls
 * its setters, grab and trigger methods, and checks the values read back, the delivered GrabData
 * frames and the ParamChanged notifications. Frames reach the GrabedData event and are put into a
 * blocking collection; NextFrame waits up to five seconds for one, and GrabOne starts a grab,
 * takes one frame, stops the grab and drains the rest. MvApi keeps one static simulated camera, so
 * parallel test runs are turned off for the assembly, and Dispose closes the camera after each
 * test.
 */
using Cameras.CalbeFen;
using Cameras.CalbeFen.Entitys;
using Cameras.Parms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cameras.MV.Tests
{
    public class CalbeFenCameraTests : IDisposable
    {
        private readonly CalbeFenCamera camera = new CalbeFenCamera(new CalbeFenCameraInfo(), new FigSpecInf());
        private readonly BlockingCollection<GrabData> frames = new BlockingCollection<GrabData>();
        /// <summary>
        /// Each ParamChanged argument is kept in arrival order, so a test can clear the list and
        /// then compare exactly which parameter types each setter reported.
        /// </summary>
        private readonly List<EnumParamType[]> changes = new List<EnumParamType[]>();

        public CalbeFenCameraTests()
        {
            camera.GrabedData += frames.Add;
            camera.ParamChanged += types => changes.Add(types);
        }
        public void Dispose()
        {
            camera.CloseCamera();
        }

        [Fact]
        public void OpenCameraSwitchesToFullSensorMono12AndManualExposure()
        {
            camera.OpenCamera();
            Assert.True(camera.IsOpen);
            // The stub starts on its 160 by 128 preset with Mono8 and auto exposure on, so 320,
            // 256, Mono12 and Off can only come from OpenCamera changing them.
            Assert.Equal(320u, camera.GetSamples().Value);
            Assert.Equal(256u, camera.GetBands().Value);
            Assert.Equal(EnumPixelFormat.Mono12, camera.GetPixelFormat().Value);
            Assert.Equal(EnumExposureMode.Off, camera.GetExposureMode().Value);
        }
        [Fact]
        public void OpenCameraAppliesSavedParameters()
        {
            camera.OpenCamera(new ExposureTime(0, 0, 20000), new AcquisitionFrameRate(0, 0, 30), new Gain(0, 0, 2),
                new PixelFormat(null, EnumPixelFormat.Mono8), new TriggerMode(null, EnumTriggerMode.Software),
                new TriggerActivation(null, EnumTriggerActivation.FallingEdge), new SampleDirection(null, EnumDirection.ConterClockwise));
            Assert.Equal(20000, camera.GetExposureTime().Value);
            Assert.Equal(30, camera.GetAcquisitionFrameRate().Value);
            Assert.Equal(2, camera.GetGain().Value);
            Assert.Equal(EnumPixelFormat.Mono8, camera.GetPixelFormat().Value);
            Assert.Equal(EnumTriggerMode.Software, camera.GetTriggerMode().Value);
            Assert.Equal(EnumTriggerActivation.FallingEdge, camera.GetTriggerActivation().Value);
            Assert.Equal(EnumDirection.ConterClockwise, camera.GetSampleDirection().Value);
        }
        [Fact]
        public void ContinuousGrabDeliversFramesUntilStopped()
        {
            camera.OpenCamera();
            camera.StartGrab();
            var first = NextFrame();
            var second = NextFrame();
            camera.StopGrab();
            Assert.Equal(320, first.Samples);
            Assert.Equal(256, first.Bands);
            Assert.Equal(EnumPixelFormat.Mono12, first.PixelFormat);
            Assert.Equal(320 * 256 * 2, first.Values.Length);
            // The stub spaces continuous frames by its frame period, the larger of the exposure
            // time and 1e6 divided by the frame rate in microseconds, so a second frame is
            // expected to arrive within a second.
            Assert.InRange(second.Milliseconds, Math.Max(first.Milliseconds, 1), 1000);
            Assert.False(camera.IsGrab);
            // Frames already delivered before StopGrab are discarded, so the following 300 ms wait
            // shows that no new frame arrives after stopping.
            DrainFrames();
            Assert.False(frames.TryTake(out _, 300));
        }
        [Fact]
        public void SoftwareTriggerGivesOneFramePerTrigger()
        {
            camera.OpenCamera();
            camera.SetTriggerMode(EnumTriggerMode.Software);
            camera.StartGrab();
            // The stub exposes by itself only in trigger mode 0, so with software triggering
            // nothing may arrive until SoftwareTrigger is called.
            Assert.False(frames.TryTake(out _, 300));
            camera.SoftwareTrigger();
            camera.SoftwareTrigger();
            NextFrame();
            NextFrame();
            Assert.False(frames.TryTake(out _, 300));
            var handled = new ManualResetEventSlim();
            // Handlers run in subscription order, so frames.Add receives each frame before this
            // handler blocks delivery until handled is set.
            camera.GrabedData += data => handled.Wait();
            // While delivery is held, all 200 triggers must still become frames. The stub queues
            // no more than NumBuffers frames, 8 unless CameraSetSysOption changes it, and discards
            // any further exposure, so the later loop of 200 NextFrame calls shows the frames were
            // not lost.
            for (int i = 0; i < 200; i++)
            {
                camera.SoftwareTrigger();
                Thread.Sleep(1);
            }
            Thread.Sleep(300);
            handled.Set();
            for (int i = 0; i < 200; i++)
            {
                NextFrame();
            }
        }
        [Fact]
        public void CloseCameraStopsGrabbingAndDoesNothingWhenClosed()
        {
            camera.OpenCamera();
            camera.StartGrab();
            camera.CloseCamera();
            Assert.False(camera.IsGrab);
            Assert.False(camera.IsOpen);
            camera.CloseCamera();
        }
        [Fact]
        public void LongerExposureTimeReadsBackAndBrightensFrames()
        {
            camera.OpenCamera();
            var dim = Mean(GrabOne());
            camera.SetExposureTime(20000);
            Assert.Equal(20000, camera.GetExposureTime().Value);
            // The stub's pixel level is proportional to exposure time until it clips at the
            // format's maximum. At gain 1 and 10000 µs the brightest pixel is 576/576 × 10000/10 =
            // 1000; at 20000 µs it is 2000, still under the 12-bit limit of 4095, so the mean
            // ratio is 2 to one decimal place.
            Assert.Equal(2, Mean(GrabOne()) / dim, 1);
        }
        [Fact]
        public void ExposureModeReadsBackAndRejectsUnknownMode()
        {
            camera.OpenCamera();
            camera.SetExposureMode(EnumExposureMode.Continuous);
            Assert.Equal(EnumExposureMode.Continuous, camera.GetExposureMode().Value);
            camera.SetExposureMode(EnumExposureMode.Off);
            Assert.Equal(EnumExposureMode.Off, camera.GetExposureMode().Value);
            // A value outside the defined modes must be refused with false.
            Assert.False(camera.SetExposureMode((EnumExposureMode)2));
        }
        [Fact]
        public void FrameRateIsClampedBetweenSixAndWhatExposureAllows()
        {
            camera.OpenCamera();
            camera.SetExposureTime(20000);
            // The rate read back is 50 because 1e6 / 20000 µs = 50 frames per second.
            Assert.Equal(50, camera.GetAcquisitionFrameRate().Value);
            camera.SetAcquisitionFrameRate(30);
            Assert.Equal(30, camera.GetAcquisitionFrameRate().Value);
            // A request for 1000 is clamped to 50 while the exposure is 20000 µs. Lowering the
            // exposure to 10000 µs, which would allow 100, must still leave the rate at 50; a
            // request for 1 is raised to the floor of 6.
            camera.SetAcquisitionFrameRate(1000);
            camera.SetExposureTime(10000);
            Assert.Equal(50, camera.GetAcquisitionFrameRate().Value);
            camera.SetAcquisitionFrameRate(1);
            Assert.Equal(6, camera.GetAcquisitionFrameRate().Value);
        }
        [Fact]
        public void GainReadsBackWithinItsRange()
        {
            camera.OpenCamera();
            camera.SetGain(4);
            var gain = camera.GetGain();
            Assert.Equal(4, gain.Value);
            Assert.True(gain.Min < gain.Max);
        }
        [Fact]
        public void PixelFormatShrinksFramesAndRejectsFormatNotOffered()
        {
            camera.OpenCamera();
            camera.SetPixelFormat(EnumPixelFormat.Mono8);
            Assert.Equal(EnumPixelFormat.Mono8, camera.GetPixelFormat().Value);
            var frame = GrabOne();
            Assert.Equal(EnumPixelFormat.Mono8, frame.PixelFormat);
            Assert.Equal(frame.Samples * frame.Bands, frame.Values.Length);
            changes.Clear();
            // The stub offers only Mono8, Mono10 and Mono12, so Mono16 must fail, leave the format
            // unchanged and raise no ParamChanged.
            Assert.False(camera.SetPixelFormat(EnumPixelFormat.Mono16));
            Assert.Equal(EnumPixelFormat.Mono8, camera.GetPixelFormat().Value);
            Assert.Empty(changes);
        }
        [Fact]
        public void TriggerModeAndActivationReadBackWithSupportedValues()
        {
            camera.OpenCamera();
            camera.SetTriggerMode(EnumTriggerMode.External);
            camera.SetTriggerActivation(EnumTriggerActivation.LevelLow);
            var mode = camera.GetTriggerMode();
            var activation = camera.GetTriggerActivation();
            Assert.Equal(EnumTriggerMode.External, mode.Value);
            // The stub accepts trigger modes 0 to 2, which matches the three supported values. The
            // four distinct activations match the four emExtTrigSignal edges and levels.
            Assert.Equal(3, mode.SupportValues.Count);
            Assert.Equal(EnumTriggerActivation.LevelLow, activation.Value);
            Assert.Equal(4, activation.SupportValues.Distinct().Count());
        }
        [Fact]
        public void SampleDirectionMirrorsFramesAndBandDirectionReadsBack()
        {
            camera.OpenCamera();
            var before = GrabOne();
            camera.SetSampleDirection(EnumDirection.ConterClockwise);
            var after = GrabOne();
            int last = before.Samples - 1;
            // In the stub's scene the level rises with x, so the first and last samples of a row
            // differ; after the sample direction is reversed, the asserts require the two values
            // to swap.
            Assert.NotEqual(Pixel(before, 0), Pixel(before, last));
            Assert.Equal(Pixel(before, 0), Pixel(after, last));
            Assert.Equal(Pixel(before, last), Pixel(after, 0));
            Assert.Equal(EnumDirection.ConterClockwise, camera.GetSampleDirection().Value);
            camera.SetBandDirection(EnumDirection.ConterClockwise);
            Assert.Equal(EnumDirection.ConterClockwise, camera.GetBandDirection().Value);
        }
        [Fact]
        public void GeometryIsFullSensorWithOneBandZoneAndNoBinning()
        {
            camera.OpenCamera();
            var bands = camera.GetBands();
            // The band count must stay at its maximum, with one disabled zone covering all 256
            // rows from offset 0.
            Assert.Equal(bands.Max, bands.Value);
            Assert.Equal(16u, bands.Inc);
            var zone = Assert.Single(camera.GetBandROI().Zones);
            Assert.False(zone.Enabled);
            Assert.Equal(0, zone.Offset.Value);
            Assert.Equal(256, zone.Height.Value);
            Assert.Equal(EnumBinning.BIN1, camera.GetSampleBinning().Value);
            Assert.Equal(EnumBinning.BIN1, camera.GetBandBinning().Value);
        }
        [Fact]
        public void DigitalShiftReadsZeroAndNotifiesWhenSet()
        {
            camera.OpenCamera();
            var shift = camera.GetDigitalShift();
            // The expected range is 0 to 0, yet setting a shift of 1 must still succeed and report
            // DigitalShift once.
            Assert.Equal(0, shift.Max);
            Assert.Equal(0, shift.Value);
            changes.Clear();
            Assert.True(camera.SetDigitalShift(1));
            Assert.Equal(new[] { EnumParamType.DigitalShift }, Assert.Single(changes));
        }
        [Fact]
        public void SettersNotifyTheirParamTypesOnlyWhileSyncParamChanged()
        {
            camera.OpenCamera();
            changes.Clear();
            camera.SetExposureTime(15000);
            camera.SetTriggerMode(EnumTriggerMode.Software);
            // Setting the exposure also reports AcquisitionFrameRate, because the exposure time
            // limits the frame rate, as the frame-rate test above shows.
            Assert.Equal(new[] { EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate }, changes[0]);
            Assert.Equal(new[] { EnumParamType.TriggerMode }, changes[1]);
            camera.SyncParamChanged = false;
            camera.SetExposureTime(12000);
            camera.SetDigitalShift(1);
            // Once SyncParamChanged is false, neither setter adds an entry, so the count stays at
            // the two from before.
            Assert.Equal(2, changes.Count);
        }
        [Fact]
        public void UnpluggingTheCameraRaisesConnectionLost()
        {
            bool lost = false;
            camera.ConnectionLost += () => lost = true;
            camera.OpenCamera();
            // Unplug pauses the stub and calls, on this thread, the connection callback registered
            // during OpenCamera, so lost is already true when the next line runs.
            MvApi.Unplug();
            Assert.True(lost);
        }

        private GrabData NextFrame()
        {
            Assert.True(frames.TryTake(out var frame, 5000));
            return frame;
        }
        private GrabData GrabOne()
        {
            camera.StartGrab();
            var frame = NextFrame();
            camera.StopGrab();
            DrainFrames();
            return frame;
        }
        private void DrainFrames()
        {
            while (frames.TryTake(out _))
            {
            }
        }
        private static int Pixel(GrabData frame, int index)
        {
            // Each sample is read as two little-endian bytes, the stub's layout for formats above
            // 8 bits, so this only gives pixel values for Mono10 and Mono12 frames.
            return BitConverter.ToUInt16(frame.Values, index * 2);
        }
        private static double Mean(GrabData frame)
        {
            // The mean is taken over Samples × Bands pixels, for example 320 × 256 = 81920 for a
            // full Mono12 frame.
            return Enumerable.Range(0, frame.Samples * frame.Bands).Average(i => Pixel(frame, i));
        }
    }
}
