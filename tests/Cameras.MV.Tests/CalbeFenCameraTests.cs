using Cameras.CalbeFen;
using Cameras.CalbeFen.Entitys;
using Cameras.Parms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cameras.MV.Tests
{
    public class CalbeFenCameraTests : IDisposable
    {
        private readonly CalbeFenCamera camera = new CalbeFenCamera(new CalbeFenCameraInfo(), new FigSpecInf());
        private readonly BlockingCollection<GrabData> frames = new BlockingCollection<GrabData>();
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
            Assert.Equal(320u, camera.GetSamples().Value);
            Assert.Equal(256u, camera.GetBands().Value);
            Assert.Equal(EnumPixelFormat.Mono12, camera.GetPixelFormat().Value);
            Assert.Equal(EnumExposureMode.Off, camera.GetExposureMode().Value);
        }
    }
}
