/*
 * Declares the empty IBaseParam marker, which lets OpenCamera accept any parameter. It also
 * defines three parameter shapes: a float range, a list of choices, and an unsigned size with a
 * step. No constructor checks that Value lies within Min and Max or among the choices.
 */
using System.Collections.Generic;

namespace Cameras.Parms
{
    public interface IBaseParam
    {
    }
    public abstract class RangeParam : IBaseParam
    {
        /// <summary>
        /// Values are stored as given; new ExposureTime(0, 0, 20000) builds fine with Value above
        /// Max.
        /// </summary>
        protected RangeParam(float max, float min, float value)
        {
            Max = max;
            Min = min;
            Value = value;
        }
        public float Max { get; }
        public float Min { get; }
        public float Value { get; }
    }
    public abstract class ChoiceParam<T> : IBaseParam
    {
        protected ChoiceParam(List<T> supportValues, T value)
        {
            SupportValues = supportValues;
            Value = value;
        }
        public List<T> SupportValues { get; }
        public T Value { get; }
    }
    public abstract class SizeParam : IBaseParam
    {
        /// <summary>
        /// The unsigned type keeps every field at zero or above.
        /// </summary>
        protected SizeParam(uint inc, uint max, uint min, uint value)
        {
            Inc = inc;
            Max = max;
            Min = min;
            Value = value;
        }
        public uint Inc { get; }
        public uint Max { get; }
        public uint Min { get; }
        public uint Value { get; }
    }
}
