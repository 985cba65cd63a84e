/*
 * Converts a knob value (0–127) into a modulation period in milliseconds for phaser, flanger,
 * chorus and tremolo effects. Each effect has slow and fast rates in hertz. The knob picks a rate
 * between them, which is turned into a period as 1000 / Hz and rounded to an integer. The first
 * method can use a curved pot law for phaser and flanger, or a straight-line law when asked.
 * Chorus and tremolo are linear in both methods. The derived static fields are computed from
 * earlier fields in declaration order.
 */
using System;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using static FenvaVo.Patch;

namespace IxvaBex.EffectsChain
{
    public class Utilities
    {public const int m_nKNOB_MODIFIER = 2;
    public const int m_nMIN_DLY_TIME = 100;
    public const int m_nMAX_DLY_TIME = 2000;

    public const double m_dLOG_LAW = 1.58647099800000;
    /// <summary>
    /// The step is 10/127, so a knob value of 0–127 maps to a pot position of 0–10 for the curved
    /// law.
    /// </summary>
    public const double m_dPOT_INCREMENT_STEP = 0.07874015748031496;

    // modulation parameters
    public const double m_dPHASER_SLOW_RATE_HZ = 0.1;
    public const double m_dPHASER_FAST_RATE_HZ = 10;
    public static double m_dPHASER_SLOW_RATE_MS = 10000;
    public static double m_dPHASER_FAST_RATE_MS = 100;
    /// <summary>
    /// Static initializers run in textual order, so these derived fields must stay below the fields
    /// they read: 10000 − 100 = 9900 ms, and 9900 / 127 ≈ 77.95 ms per step.
    /// </summary>
    public static double m_dPHASER_RANGE_MS = m_dPHASER_SLOW_RATE_MS - m_dPHASER_FAST_RATE_MS;
    public static double m_dPHASER_POT_INCREMENT = m_dPHASER_RANGE_MS / 127;

    public const double m_dFLANGER_SLOW_RATE_HZ = 0.08;
    public const double m_dFLANGER_FAST_RATE_HZ = 8.6;
    public static double m_dFLANGER_SLOW_RATE_MS = 12500;
    public static double m_dFLANGER_FAST_RATE_MS = 116.27906976744185;
    public static double m_dFLANGER_RANGE_MS = m_dFLANGER_SLOW_RATE_MS - m_dFLANGER_FAST_RATE_MS;
    public static double m_dFLANGER_POT_INCREMENT = m_dFLANGER_RANGE_MS / 127;

    public const double m_dCHORUS_SLOW_RATE_HZ = 0.28;
    public const double m_dCHORUS_FAST_RATE_HZ = 3.8;
    public static double m_dCHORUS_SLOW_RATE_MS = 3571.428571428571;
    public static double m_dCHORUS_FAST_RATE_MS = 263.1578947368421;
    /// <summary>
    /// Equals the fast rate minus the slow rate, 3.8 − 0.28. Divided by 127 it gives about 0.0277
    /// Hz per knob step.
    /// </summary>
    public static double m_dCHORUS_RANGE_HZ = 3.5199999999999996;
    public static double m_dCHORUS_POT_INCREMENT = m_dCHORUS_RANGE_HZ / 127;

    public const double m_dTREMOLO_SLOW_RATE_HZ = 0.7;
    public const double m_dTREMOLO_FAST_RATE_HZ = 12;
    public static double m_dTREMOLO_SLOW_RATE_MS = 1428.5714285714287;
    public static double m_dTREMOLO_FAST_RATE_MS = 83.33333333333333;
    /// <summary>
    /// This is 12 − 0.7 Hz, about 0.089 Hz per step, so knob 0 gives 1000 / 0.7 ≈ 1429 ms and knob
    /// 127 gives 1000 / 12 ≈ 83 ms.
    /// </summary>
    public static double m_dTREMOLO_RANGE_HZ = 11.3;
    public static double m_dTREMOLO_POT_INCREMENT = m_dTREMOLO_RANGE_HZ / 127;

       public static int ModulationKnobToMilliseconds(int nKnobValue, ModTypes currentModType, bool bAllLinearLaws = false)
        {
            switch (currentModType)
            {
                case ModTypes.Phaser:
                    if (bAllLinearLaws)
                    {
                        // The rate rises linearly from slow to fast across 0–127. Knob 64 gives
                        // 0.1 + 64 × 9.9 / 127 ≈ 5.089 Hz, and 1000 / 5.089 rounds to 197 ms.
                        double dResult = 1000 / ((nKnobValue * (m_dPHASER_FAST_RATE_HZ - m_dPHASER_SLOW_RATE_HZ) / 127) + m_dPHASER_SLOW_RATE_HZ);
                        // Math.Round with no rounding mode sends exact halves to the nearest even
                        // integer.
                        return Convert.ToInt32(Math.Round(dResult, 0));
                    }
                    else
                    {
                        double dPotValue = (nKnobValue * m_dPOT_INCREMENT_STEP);
                        // The curve f = 0.5p / (5 + 2.5p − 0.25p²) is 0 at p = 0 and 1 at p = 10,
                        // but only 0.222 at the midpoint p = 5. So the rate climbs slowly at
                        // first: 0.1 + 9.9 × 0.222 ≈ 2.3 Hz, about 435 ms.
                        double dRateHz = m_dPHASER_SLOW_RATE_HZ + (((m_dPHASER_FAST_RATE_HZ - m_dPHASER_SLOW_RATE_HZ) * ((dPotValue * 0.5) / (5 + (dPotValue * 2.5) - (dPotValue * dPotValue * 0.25))) * 1));
                        double dRate = (1 / dRateHz) * 1000;
                        return Convert.ToInt32(Math.Round(dRate, 0));
                    }

                case ModTypes.Flanger:
                    if (bAllLinearLaws)
                    {
                        double dResult = 1000 / ((nKnobValue * (m_dFLANGER_FAST_RATE_HZ - m_dFLANGER_SLOW_RATE_HZ) / 127) + m_dFLANGER_SLOW_RATE_HZ);
                        return Convert.ToInt32(Math.Round(dResult, 0));
                    }
                    else
                    {
                        double dPotValue = (nKnobValue * m_dPOT_INCREMENT_STEP);
                        // Same curve with the flanger rates: knob 0 gives 0.08 Hz (12500 ms) and
                        // knob 127 gives 8.6 Hz (about 116 ms).
                        double dRateHz = m_dFLANGER_SLOW_RATE_HZ + (((m_dFLANGER_FAST_RATE_HZ - m_dFLANGER_SLOW_RATE_HZ) * ((dPotValue * 0.5) / (5 + (dPotValue * 2.5) - (dPotValue * dPotValue * 0.25))) * 1));
                        double dRate = (1 / dRateHz) * 1000;
                        return Convert.ToInt32(Math.Round(dRate, 0));
                    }

                case ModTypes.Chorus:
                    // Chorus uses the linear law whatever bAllLinearLaws says. Knob 0 gives 1000 /
                    // 0.28 ≈ 3571 ms and knob 127 gives 1000 / 3.8 ≈ 263 ms.
                    double dChorusResult = 1000 / ((nKnobValue * m_dCHORUS_POT_INCREMENT) + m_dCHORUS_SLOW_RATE_HZ);
                    return Convert.ToInt32(Math.Round(dChorusResult, 0));

                case ModTypes.Tremolo:
                    double dTremoloResult = 1000 / ((nKnobValue * m_dTREMOLO_POT_INCREMENT) + m_dTREMOLO_SLOW_RATE_HZ);
                    return Convert.ToInt32(Math.Round(dTremoloResult, 0));
            }

            // if we got here something bad happened
            return 0; 
        }

           /// <summary>
           /// A linear-only variant with no curved law. Each case maps the knob straight to a rate
           /// and takes its period. The phaser case matches the first method's linear phaser
           /// branch, for example knob 127 gives 100 ms.
           /// </summary>
           public static int SecondGenerationModulationKnobToMilliseconds(int nKnobValue, ModTypes currentModType)
       {
           switch (currentModType)
            {
                case ModTypes.Phaser:
                    double dResult = 1000 / ((nKnobValue * (m_dPHASER_FAST_RATE_HZ - m_dPHASER_SLOW_RATE_HZ) / 127) + m_dPHASER_SLOW_RATE_HZ);
                    return Convert.ToInt32(Math.Round(dResult, 0));

                case ModTypes.Flanger:
                   double dChorusResult = 1000 / ((nKnobValue * m_dCHORUS_POT_INCREMENT) + m_dCHORUS_SLOW_RATE_HZ);
                   return Convert.ToInt32(Math.Round(dChorusResult, 0));

                case ModTypes.Chorus:
                   // The chorus case returns 0 directly, the same value as the fallback after the
                   // switch.
                   return 0;

                case ModTypes.Tremolo:
                   // Same formula as the first method's tremolo case, so both methods give the
                   // same period for every knob value.
                   double dTremoloResult = 1000 / ((nKnobValue * m_dTREMOLO_POT_INCREMENT) + m_dTREMOLO_SLOW_RATE_HZ);
                   return Convert.ToInt32(Math.Round(dTremoloResult, 0));
            }

            // if we got here something bad happened
            return 0;
        }



    }
}
