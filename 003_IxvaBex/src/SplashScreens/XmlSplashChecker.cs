using System;
using System.Collections.Generic;
using System.Linq;
using IxvaBex.Amp;
using IxvaBex.Utilities;


namespace IxvaBex.SplashScreens
{
    /// <summary>
    /// Decides whether splash screens need showing and hands out the ones not yet logged, combining
    /// the reader's data, the logger's hash checks and a ConnectionTracker built fresh per call.
    /// </summary>
    public class XmlSplashChecker : IActionChecker
    {
        #region Private_Members


        private XmlSplashLogger _logger;
        private XmlSplashReader _reader;


        #endregion


        #region Constructors


        //default ctor, mocking (unit tests)
        public XmlSplashChecker()
            : this(new XmlSplashReader(),
                   new XmlSplashLogger()) { }


        //fitnesse uses this constructor to change file paths
        public XmlSplashChecker(XmlSplashReader reader,
                                XmlSplashLogger logger)
        {
            _logger = logger;
            _reader = reader;
        }


        #endregion


        #region Public_Methods


        public bool IsActionRequired()
        {
            // The Where is lazy, so each enumeration in the two helpers below runs the date filter
            // again over the reader's result.
            var applyableDescriptors = _reader.GetXmlSplashData().Where(x => x.StartDate <= DateTime.Now &&
                                                                             DateTime.UtcNow <= x.EndDate);


            // The && short-circuits, so the connection check only runs when at least one
            // descriptor is not yet logged.
            return HasNewDescriptors(applyableDescriptors) && ShouldShowForThisAmp(applyableDescriptors);
        }


        //caller of this will NOT handle null errors
        public List<SplashScreenDescriptor>GetNewSplashScreens()
        {
            var tracker = new ConnectionTracker();


            var applyableDescriptors = _reader.GetXmlSplashData().Where(x => x.StartDate <= DateTime.Now &&
                                                                             DateTime.UtcNow <= x.EndDate);


            // ToList fixes the result before the loop, so the Log calls cannot change which
            // descriptors the lazy IsHashPresent filter would otherwise pick.
            var descriptors = applyableDescriptors.Where(x => tracker.HasAmpRangeBeenConnected(x.SupressDisplayIfOwned) == false)
                                                  .Where(x => _logger.IsHashPresent(x) == false)
                                                  .ToList();


            foreach (var each in descriptors)
            {
                _logger.Log(each);
            }


            return descriptors;
        }


        #endregion


        #region Private_Methods


        private bool HasNewDescriptors(IEnumerable<SplashScreenDescriptor> descriptors)
        {
            var loggedDescriptors = descriptors.Select(x => _logger.IsHashPresent(x));


            // An empty set gives false; otherwise the & fold is true only if every hash is
            // present, so for example [true, false] folds to false and the method returns true.
            return loggedDescriptors.Count() == 0 ? false : !loggedDescriptors.Aggregate((bool total, bool x) => total & x);
        }


        private bool ShouldShowForThisAmp(IEnumerable<SplashScreenDescriptor> descriptors)
        {
            // Returns true when any descriptor's suppress range has not been connected yet; an
            // empty set gives false.
            var tracker = new ConnectionTracker();


            //returns true if the amp will be connected to a range
            //that has not been connected before
            return descriptors.Any(x => tracker.HasAmpRangeBeenConnected(x.SupressDisplayIfOwned) == false);
        }


        #endregion
    }
}
