/*
 * Fixes the enum type of ChoiceParam for each choice parameter. The two binnings share
 * EnumBinning, and the two directions share EnumDirection. Each still has its own class, so
 * Camera.OpenCamera's type switch tells them apart. Every constructor takes the supported list
 * first and the current value second.
 */
using System.Collections.Generic;

namespace Cameras.Parms
{
    public class ExposureMode : ChoiceParam<EnumExposureMode>
    {
        public ExposureMode(List<EnumExposureMode> supportValues, EnumExposureMode value) : base(supportValues, value)
        {
        }
    }
    public class PixelFormat : ChoiceParam<EnumPixelFormat>
    {
        public PixelFormat(List<EnumPixelFormat> supportValues, EnumPixelFormat value) : base(supportValues, value)
        {
        }
    }
    /// <summary>
    /// OpenCamera has no case for SampleBinning, so passing one there has no effect.
    /// </summary>
    public class SampleBinning : ChoiceParam<EnumBinning>
    {
        public SampleBinning(List<EnumBinning> supportValues, EnumBinning value) : base(supportValues, value)
        {
        }
    }
    /// <summary>
    /// BandBinning likewise has no OpenCamera case, even though EnumParamType lists it.
    /// </summary>
    public class BandBinning : ChoiceParam<EnumBinning>
    {
        public BandBinning(List<EnumBinning> supportValues, EnumBinning value) : base(supportValues, value)
        {
        }
    }
    public class TriggerMode : ChoiceParam<EnumTriggerMode>
    {
        public TriggerMode(List<EnumTriggerMode> supportValues, EnumTriggerMode value) : base(supportValues, value)
        {
        }
    }
    public class TriggerActivation : ChoiceParam<EnumTriggerActivation>
    {
        public TriggerActivation(List<EnumTriggerActivation> supportValues, EnumTriggerActivation value) : base(supportValues, value)
        {
        }
    }
    /// <summary>
    /// OpenCamera sends this to SetSampleDirection and BandDirection to SetBandDirection, even
    /// though both carry an EnumDirection.
    /// </summary>
    public class SampleDirection : ChoiceParam<EnumDirection>
    {
        public SampleDirection(List<EnumDirection> supportValues, EnumDirection value) : base(supportValues, value)
        {
        }
    }
    public class BandDirection : ChoiceParam<EnumDirection>
    {
        public BandDirection(List<EnumDirection> supportValues, EnumDirection value) : base(supportValues, value)
        {
        }
    }
}
