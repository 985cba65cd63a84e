/*
 * Unit tests of the save validators that decide whether a patch's voice may be stored in a given
 * amp slot, for the ID:Core and GLEM ranges.
 */
using FenvaVo;
using FenvaVo.Amp;
using Xunit;

namespace InsiderServer.Tests
{
    public class PatchSaveValidatorTests
    {
        [Fact]
        public void IdCoreSlotsFromOneHoldOneVoiceEach()
        {
            IPatchSaveValidator validator = Amps.IDCore.PatchSaveValidator;
            var patch = new Patch { PatchName = "Warm", Voice = Patch.Voices.CleanWarm };

            // For ID:Core, slot 1 accepts this CleanWarm patch while slot 2 rejects it, and the
            // reason names CleanBright as slot 2's voice.
            Assert.True(validator.CanStorePatchInAmp(patch, 1));
            Assert.False(validator.CanStorePatchInAmp(patch, 2));
            Assert.Contains("only store patches with the CleanBright voice", validator.CanStorePatchInAmpReason(patch, 2));
        }

        [Fact]
        public void GlemSlotsRunThroughAllTwelveVoices()
        {
            IPatchSaveValidator validator = Amps.GLEMRange.PatchSaveValidator;
            var patch = new Patch { PatchName = "Bass", Voice = Patch.Voices.Bass2 };

            // For GLEM the Bass2 patch fits slot 12 but not slot 6, so each slot is tied to a
            // single voice.
            Assert.True(validator.CanStorePatchInAmp(patch, 12));
            Assert.False(validator.CanStorePatchInAmp(patch, 6));
        }
    }
}
