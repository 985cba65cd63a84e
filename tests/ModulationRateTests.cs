/*
 * Checks the modulation knob-to-period conversions used under the effects chains' tap LEDs: each
 * case gives a knob value of 0, 63 or 127 with a modulation type and compares the returned
 * milliseconds against a fixed span per type.
 */
using FenvaVo;
using IxvaBex.EffectsChain;
using Xunit;

namespace InsiderServer.Tests
{
    /// <summary>
    /// The speed knob's laws under the effects chains' tap LEDs: knob 0 is the slowest period,
    /// 127 the fastest.
    /// </summary>
    public class ModulationRateTests
    {
        [Fact]
        public void LinearLawsRunFromTheSlowToTheFastPeriod()
        {
            Assert.Equal(10000, Utilities.ModulationKnobToMilliseconds(0, Patch.ModTypes.Phaser, true));
            // The expected values fit a rate that is linear in the knob, not a linear period: 0.1
            // Hz at 0 to 10 Hz at 127, so knob 63 gives about 5.01 Hz, a period near 200 ms.
            Assert.Equal(200, Utilities.ModulationKnobToMilliseconds(63, Patch.ModTypes.Phaser, true));
            Assert.Equal(100, Utilities.ModulationKnobToMilliseconds(127, Patch.ModTypes.Phaser, true));
            Assert.Equal(12500, Utilities.ModulationKnobToMilliseconds(0, Patch.ModTypes.Flanger, true));
            Assert.Equal(116, Utilities.ModulationKnobToMilliseconds(127, Patch.ModTypes.Flanger, true));
            Assert.Equal(3571, Utilities.ModulationKnobToMilliseconds(0, Patch.ModTypes.Chorus));
            Assert.Equal(263, Utilities.ModulationKnobToMilliseconds(127, Patch.ModTypes.Chorus));
        }

        [Fact]
        public void SecondGenerationChorusFlangerTakesTheChorusSpan()
        {
            Assert.Equal(10000, Utilities.SecondGenerationModulationKnobToMilliseconds(0, Patch.ModTypes.Phaser));
            Assert.Equal(100, Utilities.SecondGenerationModulationKnobToMilliseconds(127, Patch.ModTypes.Phaser));
            // ChorusFlanger is cast from the Kennet enum into ModTypes and must give the same 3571
            // to 263 ms span as Chorus does in the first test.
            Assert.Equal(3571, Utilities.SecondGenerationModulationKnobToMilliseconds(0, (Patch.ModTypes)Patch.KennetModTypes.ChorusFlanger));
            Assert.Equal(263, Utilities.SecondGenerationModulationKnobToMilliseconds(127, (Patch.ModTypes)Patch.KennetModTypes.ChorusFlanger));
        }
    }
}
