/*
 * Holds one catalogue of audio effect descriptions, one per effect variant, and exposes four slots
 * each for modulation, delay and reverb-or-distortion effects, read by type and slot number. The
 * singleton builds every Effect once in its constructor and fills the slots with the first
 * variants. Afterwards SwitchEffectsIfNeeded swaps slots by voice, and SetEffectVariants
 * overwrites slots from a patch. Reverbs and distortions share one array, so what GetEffect
 * returns for either type depends on the switch made last.
 */
using System;
using System.Collections.Generic;
using FenvaVo;
using IxvaBex.SplashScreens;
using FenvaVo.Utilities;
using IxvaBex.Utilities;
using Microsoft.Xna.Framework;

namespace IxvaBex
{
	public class EffectsManager
	{
			#region PROPERTIES
			/// <summary>
			/// Creates the instance on first access inside the lock, so concurrent first callers
			/// get the same object and the constructor, with its splash-screen notification, runs
			/// once.
			/// </summary>
			public static EffectsManager Instance
			{
					get
					{
							lock (m_padlock)
							{
									if (m_FxManInstance == null)
									{
											m_FxManInstance = new EffectsManager();
									}
									return m_FxManInstance;
							}
					}
			}
			#endregion PROPERTIES

			#region PUBLIC METHODS
			/// <summary>
			/// Picks the slot array for the type and returns the entry at that index. Reverb and
			/// Distortion both read the shared third array. A slot outside 0 to 3, or a type not
			/// listed, yields null.
			/// </summary>
			public Effect GetEffect(Patch.EffectTypes effectType, int nSlotNumber)
			{
					// would be better to throw an ArgumentOutOfRange Exception but that would require	wrapping pretty much all the 
					// GUI existing code in try / catch blocks
					if (nSlotNumber < 0 || nSlotNumber > 3)
					{
							return null;
					}

					if (effectType == Patch.EffectTypes.Modulation)
					{
							return _modulations[nSlotNumber];
					}
					else if (effectType == Patch.EffectTypes.Delay)
					{
							return _delays[nSlotNumber];
					}
					else if (effectType == Patch.EffectTypes.Reverb)
					{
							return _reverbs[nSlotNumber];
					}
					else if (effectType == Patch.EffectTypes.Distortion)
					{
							return _reverbs[nSlotNumber];
					}
					
					return null;
			}

			/// <summary>
			/// Voices for which Patch.IsBassVoice is true load the distortions and the envelope.
			/// Other voices load the reverbs and, by the flag, either the second-generation or the
			/// first modulation variants for slots 1 and 2. Modulation slots 0 and 3 and all delay
			/// slots are left untouched.
			/// </summary>
			public void SwitchEffectsIfNeeded(int voice, bool bIsSecondGeneration = false)
			{
					if (Patch.IsBassVoice(voice))
					{
							SwitchToBassEffects();
					}
					else
					{
							SwitchToRegularEffects(bIsSecondGeneration);
					}
			}

			public void SetEffectVariants(Patch currentPatch)
			{
					// The slot number given here alone fixes the position. SetEffectVariant picks
					// the array from the type of the variant's effect.
					SetEffectVariant(currentPatch.PhaserType, 0);	
					SetEffectVariant(currentPatch.FlangerType, 1);
					SetEffectVariant(currentPatch.ChorusType, 2);
					SetEffectVariant(currentPatch.TremoloType, 3);
			
					SetEffectVariant(currentPatch.LinearType, 0);
					SetEffectVariant(currentPatch.AnalogueType, 1);
					SetEffectVariant(currentPatch.TapeType, 2);
					SetEffectVariant(currentPatch.MultiType, 3);

					SetEffectVariant(currentPatch.RoomType, 0);
					SetEffectVariant(currentPatch.HallType, 1);
					SetEffectVariant(currentPatch.SpringType, 2);
					SetEffectVariant(currentPatch.PlateType, 3);
			}

			/// <summary>
			/// Reads PreferredSlot from the catalogue entry for the patch's variant. The dictionary
			/// indexer throws KeyNotFoundException for a variant with no entry, unlike
			/// SetEffectVariant, which checks first.
			/// </summary>
			public int GetSlotForEffect(IEffectPatch effectPatch)
			{
					return _effectsStore[effectPatch.EffectVariant].PreferredSlot;
			}
			#endregion PUBLIC METHODS

			#region PRIVATE METHODS
			/// <summary>
			/// Builds all nineteen catalogue entries before any slot assignment, since the slot
			/// arrays and SetReverbs read from the dictionary and a missing key would throw.
			/// PreferredSlot matches where the switch methods place variants: the envelope and
			/// chorus-flanger use 1 and the octaver 2.
			/// </summary>
			private EffectsManager()
			{
					_effectsStore[Patch.EffectVariants.FirstPhaser] = CreateEffect(Patch.EffectTypes.Modulation, Patch.EffectVariants.FirstPhaser, 0, "MIX", "DEPTH", "SPEED", "UNUSED");
					_effectsStore[Patch.EffectVariants.FirstFlanger] = CreateEffect(Patch.EffectTypes.Modulation, Patch.EffectVariants.FirstFlanger, 1, "F' BACK", "DEPTH", "SPEED", "MANUAL");
					_effectsStore[Patch.EffectVariants.FirstChorus] = CreateEffect(Patch.EffectTypes.Modulation, Patch.EffectVariants.FirstChorus, 2, "MIX", "DEPTH", "SPEED", "UNUSED");
					_effectsStore[Patch.EffectVariants.FirstTremolo] = CreateEffect(Patch.EffectTypes.Modulation, Patch.EffectVariants.FirstTremolo, 3, "PITCH", "DEPTH", "SPEED", "UNUSED");
					_effectsStore[Patch.EffectVariants.Envelope] = CreateEffect(Patch.EffectTypes.Modulation, Patch.EffectVariants.Envelope, 1, "SENS.", "DEPTH", "UNUSED", "UNUSED");
					_effectsStore[Patch.EffectVariants.ChorusFlanger] = CreateEffect(Patch.EffectTypes.Modulation, Patch.EffectVariants.ChorusFlanger, 1, "MORPH", "MIX", "SPEED", "DEPTH");
					_effectsStore[Patch.EffectVariants.Octaver] = CreateEffect(Patch.EffectTypes.Modulation, Patch.EffectVariants.Octaver, 2, "PITCH", "MIX", "UNUSED", "UNUSED");

					_effectsStore[Patch.EffectVariants.FirstLinear] = CreateEffect(Patch.EffectTypes.Delay, Patch.EffectVariants.FirstLinear, 0, "F' BACK", "LEVEL", "TIME", "UNUSED");
					_effectsStore[Patch.EffectVariants.FirstAnalogue] = CreateEffect(Patch.EffectTypes.Delay, Patch.EffectVariants.FirstAnalogue, 1, "F' BACK", "LEVEL", "TIME", "UNUSED");
					_effectsStore[Patch.EffectVariants.FirstTape] = CreateEffect(Patch.EffectTypes.Delay, Patch.EffectVariants.FirstTape, 2, "F' BACK", "LEVEL", "TIME", "UNUSED");
					_effectsStore[Patch.EffectVariants.FirstMulti] = CreateEffect(Patch.EffectTypes.Delay, Patch.EffectVariants.FirstMulti, 3, "F' BACK", "LEVEL", "TIME", "UNUSED");
					
					_effectsStore[Patch.EffectVariants.FirstRoom] = CreateEffect(Patch.EffectTypes.Reverb, Patch.EffectVariants.FirstRoom, 0, "SIZE", "LEVEL", "UNUSED", "UNUSED");
					_effectsStore[Patch.EffectVariants.FirstHall] = CreateEffect(Patch.EffectTypes.Reverb, Patch.EffectVariants.FirstHall, 1, "SIZE", "LEVEL", "UNUSED", "UNUSED");
					_effectsStore[Patch.EffectVariants.FirstSpring] = CreateEffect(Patch.EffectTypes.Reverb, Patch.EffectVariants.FirstSpring, 2, "SIZE", "LEVEL", "UNUSED", "UNUSED");
					_effectsStore[Patch.EffectVariants.FirstPlate] = CreateEffect(Patch.EffectTypes.Reverb, Patch.EffectVariants.FirstPlate, 3, "SIZE", "LEVEL", "UNUSED", "UNUSED");
			
					_effectsStore[Patch.EffectVariants.Drive] = CreateEffect(Patch.EffectTypes.Distortion, Patch.EffectVariants.Drive, 0, "BLEND", "GAIN", "UNUSED", "UNUSED");
					_effectsStore[Patch.EffectVariants.Dist] = CreateEffect(Patch.EffectTypes.Distortion, Patch.EffectVariants.Dist, 1, "BLEND", "GAIN", "UNUSED", "UNUSED");
					_effectsStore[Patch.EffectVariants.Modern] = CreateEffect(Patch.EffectTypes.Distortion, Patch.EffectVariants.Modern, 2, "BLEND", "GAIN", "UNUSED", "UNUSED");
					_effectsStore[Patch.EffectVariants.Fuzz] = CreateEffect(Patch.EffectTypes.Distortion, Patch.EffectVariants.Fuzz, 3, "BLEND", "GAIN", "UNUSED", "UNUSED");

					// The default modulation slots hold phaser, flanger, chorus and tremolo in
					// that order. The switch methods later replace only slots 1 and 2.
					_modulations[0] = _effectsStore[Patch.EffectVariants.FirstPhaser];
					_modulations[1] = _effectsStore[Patch.EffectVariants.FirstFlanger];
					_modulations[2] = _effectsStore[Patch.EffectVariants.FirstChorus];
					_modulations[3] = _effectsStore[Patch.EffectVariants.FirstTremolo];

					_delays[0] = _effectsStore[Patch.EffectVariants.FirstLinear];
					_delays[1] = _effectsStore[Patch.EffectVariants.FirstAnalogue];
					_delays[2] = _effectsStore[Patch.EffectVariants.FirstTape];
					_delays[3] = _effectsStore[Patch.EffectVariants.FirstMulti];

					// Reverbs are the default contents of the shared array. The splash screen is
					// told only once the catalogue and all three arrays are filled.
					SetReverbs();	
					SplashScreenController.EffectCreationCompleted();
					m_bInitialised = true;
			}

			private void SetReverbs()
			{
					_reverbs[0] = _effectsStore[Patch.EffectVariants.FirstRoom];
					_reverbs[1] = _effectsStore[Patch.EffectVariants.FirstHall];
					_reverbs[2] = _effectsStore[Patch.EffectVariants.FirstSpring];
					_reverbs[3] = _effectsStore[Patch.EffectVariants.FirstPlate];
			}

			/// <summary>
			/// Writes into the reverb array rather than a separate one. That is why GetEffect
			/// answers Distortion from that array, and why a later SetReverbs undoes this.
			/// </summary>
			private void SetDistortions()
			{
					_reverbs[0] = _effectsStore[Patch.EffectVariants.Drive];
					_reverbs[1] = _effectsStore[Patch.EffectVariants.Dist];
					_reverbs[2] = _effectsStore[Patch.EffectVariants.Modern];
					_reverbs[3] = _effectsStore[Patch.EffectVariants.Fuzz];
			}

			/// <summary>
			/// SetReverbs runs first so that distortions left by a bass switch are replaced. The
			/// early return keeps slots 1 and 2 on the second-generation variants; without it the
			/// next two lines would restore the flanger and chorus.
			/// </summary>
			private void SwitchToRegularEffects(bool bIsSecondGeneration = false)
			{
					SetReverbs();

					if (bIsSecondGeneration)
					{
							_modulations[1] = _effectsStore[Patch.EffectVariants.ChorusFlanger];
							_modulations[2] = _effectsStore[Patch.EffectVariants.Octaver];
							return;
					}

					_modulations[1] = _effectsStore[Patch.EffectVariants.FirstFlanger];
					_modulations[2] = _effectsStore[Patch.EffectVariants.FirstChorus];
			}

			private void SwitchToBassEffects()
			{
					// Slot 1 of the modulations becomes the envelope. Slot 2 is restored to the
					// chorus because an earlier second-generation switch may have replaced it.
					SetDistortions();
					_modulations[1] = _effectsStore[Patch.EffectVariants.Envelope];
					_modulations[2] = _effectsStore[Patch.EffectVariants.FirstChorus];
			}

			private void SetEffectVariant(Patch.EffectVariants effectVariant, int nSlotNum)
			{
					// The array follows the type of the variant's effect, as the library's enum keeps
					// bass and second-generation variants after the reverbs. A variant with no
					// effect of its own (e.g. PHASER 2) leaves the slot as it is.
					Effect effect;
					if (!_effectsStore.TryGetValue(effectVariant, out effect))
					{
							return;
					}

					// Example: the Octaver entry has type Modulation, so SetEffectVariant(Octaver,
					// 2) writes modulation slot 2. Reverb and Distortion entries both fall to the
					// else branch and land in the shared array.
					if (effect.EffectType == Patch.EffectTypes.Modulation)
					{
							_modulations[nSlotNum] = effect;
					}
					else if (effect.EffectType == Patch.EffectTypes.Delay)
					{
							_delays[nSlotNum] = effect;
					}
					else
					{
							_reverbs[nSlotNum] = effect;
					}
			}

			private Effect CreateEffect(Patch.EffectTypes enType, Patch.EffectVariants enVariant, int preferredSlot, string szControl1Name, string szControl2Name, string szControl3Name = "UNUSED", string szControl4Name = "UNUSED")
			{
					// Every call in the constructor passes all four control names, so the UNUSED
					// defaults are not relied on. EffectName comes from Enumeration.GetDescription
					// for the variant.
					return new Effect
					{
							EffectType = enType,
							EffectVariant = enVariant,
							PreferredSlot = preferredSlot,
							EffectName = Enumeration.GetDescription(enVariant),
							Control1Name = szControl1Name,
							Control2Name = szControl2Name,
							Control3Name = szControl3Name,
							Control4Name = szControl4Name
					};
			}
			#endregion PRIVATE METHODS
			
			#region PARAMETERS

			private static EffectsManager m_FxManInstance = null;
			private static readonly object m_padlock = new object();

			private bool m_bInitialised = false;

			/// <summary>
			/// Catalogue keyed by variant. Each Effect object is created once here and shared by
			/// reference with the slot arrays below.
			/// </summary>
			private Dictionary<Patch.EffectVariants, Effect> _effectsStore = new Dictionary<Patch.EffectVariants, Effect>();
			/// <summary>
			/// Each array is indexed by slot number 0 to 3, the range GetEffect checks. _reverbs
			/// also holds the distortions while a bass voice is active.
			/// </summary>
			private Effect[] _modulations = new Effect[4];
			private Effect[] _delays = new Effect[4];
			private Effect[] _reverbs = new Effect[4];
			#endregion PARAMETERS
	}
}
