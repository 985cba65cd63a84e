using System;
using System.Collections.Generic;

namespace IxvaBex.SplashScreens
{
    /// <summary>
    /// One advert of the marketing XML: what to show, where its link goes, when to show it, and
    /// the amp ranges whose owners are not shown it.
    /// </summary>
    public class SplashScreenDescriptor
    {
        public Uri Display { get; set; }
        public Uri DirectTo { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<string> SupressDisplayIfOwned { get; set; }

        /// <summary>
        /// XmlSplashLogger stores this hash to know an advert was shown, so it is built from the
        /// advert's values and is the same for the same advert read again, in any session.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 31 + StableHash(Display == null ? string.Empty : Display.OriginalString);
            hash = hash * 31 + StableHash(DirectTo == null ? string.Empty : DirectTo.OriginalString);
            hash = hash * 31 + StartDate.Ticks.GetHashCode();
            hash = hash * 31 + EndDate.Ticks.GetHashCode();
            return hash;
        }

        private static int StableHash(string text)
        {
            int hash = 0;
            foreach (char c in text)
            {
                hash = hash * 31 + c;
            }
            return hash;
        }
    }
}
