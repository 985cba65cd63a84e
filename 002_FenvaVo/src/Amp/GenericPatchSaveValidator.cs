/*
 * Decides whether a patch may be saved to a numbered location by comparing the patch's voice with
 * the voice that a subclass-supplied map gives that location, and builds the matching explanation
 * text. Both methods index the same map, so a location missing from it throws
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

namespace FenvaVo.Amp
{
    public abstract class GenericPatchSaveValidator : IPatchSaveValidator
    {
        protected GenericPatchSaveValidator(Dictionary<int, Patch.Voices> voicePatchLookup)
        {
            _voicePatchLookup = voicePatchLookup;
        }

        public bool CanStorePatchInAmp(Patch patch, int targetLocation)
        {
            return patch.Voice == _voicePatchLookup[targetLocation];
        }

        public string CanStorePatchInAmpReason(Patch patch, int targetLocation)
        {
            // The text is built whether or not the store would succeed, so callers choose when to
            // show it.
            string reason = string.Format("Cannot store Patch '{0}' in location {1}, because the patch uses the {2} voice. This location can only store patches with the {3} voice.",
                patch.PatchName,
                targetLocation,
                Enum.GetName(typeof (Patch.Voices), patch.Voice),
                Enum.GetName(typeof (Patch.Voices), _voicePatchLookup[targetLocation]));

            return reason;
        }

        private Dictionary<int, Patch.Voices> _voicePatchLookup;
    }
}
