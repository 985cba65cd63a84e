using System.Collections.Generic;
using System.Linq;
using FenvaVo.Amp;
using IxvaBex.Utilities;

namespace IxvaBex.Amp
{
    /// <summary>
    /// Remembers, in the user's isolated storage, the names of the amp ranges that have ever been
    /// connected, so adverts can be kept from owners and shown on a new range's first connection.
    /// </summary>
    public class ConnectionTracker : IActionChecker
    {
        private const string CONNECTED_RANGES_KEY = "ConnectedAmpRanges";

        /// <summary>
        /// Called once the amp's settings have been read.
        /// </summary>
        public void RecordConnection(short rangeID, GlobalSettingsData settings)
        {
            string szRange = Amps.LookupRangebyRangeID(rangeID).Range;
            List<string> lstRanges = GetConnectedRanges();
            if (!lstRanges.Contains(szRange))
            {
                lstRanges.Add(szRange);
                UserData.UpdateOrAdd(CONNECTED_RANGES_KEY, lstRanges);
            }
        }

        /// <summary>
        /// True when any of the given range names (as AmpRange.Range) has been connected.
        /// </summary>
        public bool HasAmpRangeBeenConnected(List<string> ranges)
        {
            List<string> lstConnected = GetConnectedRanges();
            return ranges.Any(x => lstConnected.Contains(x));
        }

        /// <summary>
        /// The marketing splash is for users who have never connected an amp.
        /// </summary>
        public bool IsActionRequired()
        {
            return GetConnectedRanges().Count == 0;
        }

        private List<string> GetConnectedRanges()
        {
            return (UserData.GetData(CONNECTED_RANGES_KEY) as List<string>) ?? new List<string>();
        }
    }
}
