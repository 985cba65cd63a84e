using System;

namespace IxvaBex.Utilities
{
    public static class TaldatecConverters
    {
        /// <summary>
        /// Converts time value to knob equivalent.  
        /// </summary>
        /// <param name="dMinimumTime"></param>
        /// <param name="dMaximumTime"></param>
        /// <param name="nTimeValue"></param>
        /// <returns></returns>
        public static UInt16 MillisecondsToKnob_Linear(double dMinimumTime, double dMaximumTime, int nTimeValue)
        {
            // 1. Scale the min and max times to 0..127
            double dKnobValueRange = dMaximumTime - dMinimumTime;//calculated in MS, i.e. 5000ms
            // Maps [min, max] ms onto 0..127. For 0..5000 the scaler is 0.0254, so 1000 ms gives
            // 25.4, rounded to 25. Min and max must differ.
            double dKnobScaler = 127 / dKnobValueRange;          //0.0254

            // 2. Get the time passed in into the same range
            double dInputVal = Convert.ToDouble(nTimeValue);
            double dInputOffset = dInputVal - dMinimumTime;
            double dScaledVal = dKnobScaler * dInputOffset;

            // Math.Round rounds halves to even, so 63.5 gives 64 and 62.5 gives 62.
            double dRounded = Math.Round(dScaledVal, 0);

            // Times outside the range clamp to 0 or 127.
            if (dRounded > 127)
            {
                return Convert.ToUInt16(127);
            }
            else if (dRounded < 0)
            {
                return 0;
            }

            return Convert.ToUInt16(dRounded);
        }

        /// <summary>
        /// Converts knob to a time value equivalent.  
        /// </summary>
        /// <param name="dMinimumTime"></param>
        /// <param name="dMaximumTime"></param>
        /// <param name="nKnobValue"></param>
        /// <returns></returns>
        public static UInt16 KnobToMilliseconds_Linear(double dMinimumTime, double dMaximumTime, int nKnobValue)
        {
            // 1. Scale the min and max values to 0..127
            double dKnobValueRange = dMaximumTime - dMinimumTime;
            // Inverse of MillisecondsToKnob_Linear with no clamping. Knob 25 over 0..5000 gives
            // 984.25, so 984, not the 1000 that produced it. A result outside 0..65535 makes
            // Convert.ToUInt16 throw.
            double dKnobScaler = 127 / dKnobValueRange;

            // 2. Get the time passed in into the same range
            double dScaledValue = nKnobValue / dKnobScaler + dMinimumTime;

            return Convert.ToUInt16(Math.Round(dScaledValue, 0));
        }

        /// <summary>
        /// Converts a range of 0 to dMaxValue to 0 to 10, normalised.  
        /// </summary>
        /// <param name="dValue"></param>
        /// <param name="dMaxValue"></param>
        /// <returns></returns>
        public static double Value_0to10(double dValue, double dMaxValue, int nDecimalPlaces)
        {
            // Not clamped, so a value above dMaxValue yields more than 10. For example, 64 of 127
            // at one decimal place gives 5.0.
            return Math.Round((dValue / dMaxValue) * 10, nDecimalPlaces);
        }
    }
}
