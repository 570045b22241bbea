/*
 * Enumerations for the choice parameters, plus EnumParamType, which names the parameters in
 * ParamChanged notifications.
 */
namespace Cameras
{
    public enum EnumPixelFormat
    {
        Mono8,
        Mono10,
        Mono12,
        Mono14,
        Mono16
    }
    public enum EnumExposureMode
    {
        Off,
        Continuous
    }
    public enum EnumTriggerMode
    {
        Off,
        Software,
        External
    }
    public enum EnumTriggerActivation
    {
        RisingEdge,
        FallingEdge,
        LevelHigh,
        LevelLow
    }
    /// <summary>
    /// Has a single member, so a binning's supported list can hold only BIN1.
    /// </summary>
    public enum EnumBinning
    {
        BIN1
    }
    public enum EnumDirection
    {
        Clockwise,
        ConterClockwise
    }
    /// <summary>
    /// Has no entries for Samples, Bands, SampleBinning or BandROI; BandBinning is the only binning
    /// listed.
    /// </summary>
    public enum EnumParamType
    {
        AcquisitionFrameRate,
        ExposureMode,
        ExposureTime,
        Gain,
        PixelFormat,
        TriggerMode,
        TriggerActivation,
        SampleDirection,
        BandBinning,
        BandDirection,
        DigitalShift
    }
}
