/*
 * Pins the library rules that the client's patch sync, recall, store and effect library rely on.
 * The tests cover range lookup by USB range ID, firmware handshake parsing for two amp families,
 * store and recall permissions, how a library effect is placed into a patch, and patch value
 * equality.
 */
using System;
using FenvaVo;
using FenvaVo.Amp;
using Xunit;

namespace InsiderServer.Tests
{
    /// <summary>
    /// The library rules under the client's amp patch sync, recall, store and effect library.
    /// </summary>
    public class PatchMessageTests
    {
        [Fact]
        public void UsbStateRangeIdPicksTheRangeWhoseSlotsAreSynced()
        {
            Assert.Equal(36, Amps.LookupRangebyRangeID(0x30).StandardPatchStorageSlots);
            // An unknown ID gives back the shared InvalidAmpRange instance rather than null, so
            // the check is by reference.
            Assert.Same(Amps.InvalidAmpRange, Amps.LookupRangebyRangeID(0x7F));
        }

        [Fact]
        public void IdSeriesHandshakeOfTheOlderLayoutHasNoMajorByte()
        {
            byte[] reply = new byte[MessageConstants.PacketSize];
            reply[4] = 1;
            reply[5] = 7;
            reply[6] = 9;

            // The bytes at indexes 4, 5 and 6 (1, 7, 9) come back as 9.1.7, so the major is read
            // from byte 6, the minor from byte 4 and the build from byte 5.
            Assert.Equal(new Version(9, 1, 7), Amps.IDSeries.AmpMessageParser.ParseFirmwareHandshake(reply));
            reply[3] = 0x02;
            // With byte 3 set to 0x02, the same bytes give 0.1.7, so byte 6 is no longer read as
            // the major.
            Assert.Equal(new Version(0, 1, 7), Amps.IDSeries.AmpMessageParser.ParseFirmwareHandshake(reply));
        }

        [Fact]
        public void IdCoreHandshakeReadsMajorMinorBuildFromBytesFourToSix()
        {
            byte[] reply = new byte[MessageConstants.PacketSize];
            reply[4] = 2;
            reply[5] = 1;
            reply[6] = 7;

            Assert.Equal(new Version(2, 1, 7), Amps.IDCore.AmpMessageParser.ParseFirmwareHandshake(reply));
            // A 32-byte reply is rejected with ArgumentException, while a reply of PacketSize is
            // parsed.
            Assert.Throws<ArgumentException>(() => Amps.IDCore.AmpMessageParser.ParseFirmwareHandshake(new byte[32]));
        }

        [Fact]
        public void IdSeriesAndKennetStoreAnyPatchInAnySlot()
        {
            var patch = new Patch { Voice = Patch.Voices.Bass2 };

            // A Bass2 voice is accepted both in slot 128 and in slot 1.
            Assert.True(Amps.IDSeries.PatchSaveValidator.CanStorePatchInAmp(patch, 128));
            Assert.True(Amps.Kennet.PatchSaveValidator.CanStorePatchInAmp(patch, 1));
        }

        [Fact]
        public void IdSeriesRecallsOnlyClassicVoicesWhileGlemTakesAll()
        {
            var patch = new Patch { Voice = Patch.Voices.Acoustic1 };

            Assert.False(Amps.IDSeries.CanLoad(patch));
            // The same Acoustic1 patch that IDSeries refuses is accepted by the GLEM range.
            Assert.True(Amps.GLEMRange.CanLoad(patch));
        }

        [Fact]
        public void LibraryEffectGoesIntoItsFamilyAndTakesFocus()
        {
            var patch = new Patch();
            patch.ApplyEffectPatchParameters(new EffectPatchParameters
            {
                EffectType = Patch.EffectTypes.Delay,
                EffectVariant = Patch.EffectVariants.Tape2,
                EffectLevel = 90,
                EffectOn = true
            });

            // A Tape2 delay selects the Tape delay family, keeps Tape2 as its variant, carries
            // level 90 and moves focus to the delay.
            Assert.Equal(Patch.DlyTypes.Tape, patch.CurrentDly);
            Assert.Equal(Patch.EffectVariants.Tape2, patch.TapeType);
            Assert.Equal(90, patch.DlyLevel);
            Assert.Equal(Patch.FocusedEffects.DlySelected, patch.FocusedEffect);
        }

        [Fact]
        public void LibraryBassEffectsTakeTheSlotsTheyReplace()
        {
            var patch = new Patch();
            patch.ApplyEffectPatchParameters(new EffectPatchParameters { EffectType = Patch.EffectTypes.Distortion, EffectVariant = Patch.EffectVariants.Modern });
            patch.ApplyEffectPatchParameters(new EffectPatchParameters { EffectType = Patch.EffectTypes.Modulation, EffectVariant = Patch.EffectVariants.Envelope });

            Assert.Equal(Patch.DistTypes.Modern, patch.CurrentDist);
            // An Envelope modulation lands in the Flanger slot, with Envelope stored as the
            // flanger's variant.
            Assert.Equal(Patch.ModTypes.Flanger, patch.CurrentMod);
            Assert.Equal(Patch.EffectVariants.Envelope, patch.FlangerType);
        }

        [Fact]
        public void AmpSettingsThatDifferOnlyInTheHallVariantAreNotTheSameSound()
        {
            var patch = new Patch();

            Assert.True(patch.HasSameValuesAs(new Patch()));
            // Two default patches compare equal, but changing only HallType to Hall3 makes them
            // differ.
            Assert.False(patch.HasSameValuesAs(new Patch { HallType = Patch.EffectVariants.Hall3 }));
        }
    }
}
