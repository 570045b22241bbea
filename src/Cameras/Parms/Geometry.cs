/*
 * Describes sensor geometry. Samples and Bands are unsigned sizes with a step. BandROI lists band
 * zones, and each zone's offset and height is an Integer with its own limits.
 */
using System.Collections.Generic;

namespace Cameras.Parms
{
    public class Samples : SizeParam
    {
        /// <summary>
        /// Argument order is inc, max, min, value, which differs from Integer's max, min, inc,
        /// value.
        /// </summary>
        public Samples(uint inc, uint max, uint min, uint value) : base(inc, max, min, value)
        {
        }
    }
    public class Bands : SizeParam
    {
        public Bands(uint inc, uint max, uint min, uint value) : base(inc, max, min, value)
        {
        }
    }
    public class Integer : IBaseParam
    {
        /// <summary>
        /// For example, new Integer(100, 0, 4, 8) gives Max 100, Min 0, Inc 4 and Value 8.
        /// </summary>
        public Integer(int max, int min, int inc, int value)
        {
            Max = max;
            Min = min;
            Inc = inc;
            Value = value;
        }
        public int Max { get; }
        public int Min { get; }
        public int Inc { get; }
        public int Value { get; }
    }
    public class BandZone : IBaseParam
    {
        public BandZone(int index, bool enabled, Integer offset, Integer height)
        {
            Index = index;
            Enabled = enabled;
            Offset = offset;
            Height = height;
        }
        public int Index { get; }
        public bool Enabled { get; }
        public Integer Offset { get; }
        public Integer Height { get; }
    }
    public class BandROI : IBaseParam
    {
        /// <summary>
        /// Keeps the given list itself, so later changes to that list show through Zones.
        /// </summary>
        public BandROI(List<BandZone> zones)
        {
            Zones = zones;
        }
        public List<BandZone> Zones { get; }
    }
}
