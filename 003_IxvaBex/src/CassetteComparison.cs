using System;

namespace IxvaBex
{
    /// <summary>
    /// The sort orders of the audio-track library. The list is viewed from its bottom, so blank
    /// cassettes (the spacer with CassetteStyle -1 first) stay at the top in every order and the
    /// tracks end at the bottom.
    /// </summary>
    public static class CassetteComparison
    {
        public static int CompareCassettesByName_A_Bottom(CassetteCase x, CassetteCase y)
        {
            int nBlanks = CompareBlanks(x, y);
            return (nBlanks != 0) ? nBlanks : string.Compare(y.DisplayName, x.DisplayName);
        }

        public static int CompareCassettesByName_Z_Bottom(CassetteCase x, CassetteCase y)
        {
            int nBlanks = CompareBlanks(x, y);
            return (nBlanks != 0) ? nBlanks : string.Compare(x.DisplayName, y.DisplayName);
        }

        public static int CompareCassettesByDateImported_OldestBottom(CassetteCase x, CassetteCase y)
        {
            int nBlanks = CompareBlanks(x, y);
            return (nBlanks != 0) ? nBlanks : y.DateTrackImported.CompareTo(x.DateTrackImported);
        }

        public static int CompareCassettesByDateImported_NewestBottom(CassetteCase x, CassetteCase y)
        {
            int nBlanks = CompareBlanks(x, y);
            return (nBlanks != 0) ? nBlanks : x.DateTrackImported.CompareTo(y.DateTrackImported);
        }

        private static int CompareBlanks(CassetteCase x, CassetteCase y)
        {
            return BlankRank(x).CompareTo(BlankRank(y));
        }

        private static int BlankRank(CassetteCase cassette)
        {
            if (!cassette.IsBlank)
                return 2;
            return (cassette.CassetteStyle == -1) ? 0 : 1;
        }
    }
}
