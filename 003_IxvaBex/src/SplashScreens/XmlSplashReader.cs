/*
 * Turns an XML advert feed into splash screen descriptors. The constructor starts the download,
 * and GetXmlSplashData later parses the text and maps each Advert element to a descriptor,
 * returning an empty list on any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxvaBex.Utilities;

namespace IxvaBex.SplashScreens
{
    public class XmlSplashReader
    {
        private RemoteStringReader _remoteStringReader;


        public XmlSplashReader() : this(new Uri("http://www.adverts.example/adverts/adverts.xml")) { }
        public XmlSplashReader(Uri xmlSplashLocation)
        {
            _remoteStringReader = new RemoteStringReader(xmlSplashLocation);
            // The download starts in the constructor, so GetXmlSplashData must be called after it;
            // GetRawXml later reads the result from this same reader through WaitForDownload.
            _remoteStringReader.DownloadStringAsync();
        }

        public List<SplashScreenDescriptor> GetXmlSplashData()
        {
            //Get the raw XML
            try
            {
                XDocument rawXml = GetRawXml();
                //Calculate the descriptors
                List<SplashScreenDescriptor> descriptors = (from advert in rawXml.Descendants("Advert")
                                                            select new SplashScreenDescriptor()
                                                            {
                                                                // A missing element or attribute, a bad URI or an
                                                                // unparsable date throws here, and the catch below
                                                                // then drops every advert, not just the faulty one.
                                                                Display = new Uri(advert.Element("Display").Attribute("Link").Value),
                                                                DirectTo = new Uri(advert.Element("DirectTo").Attribute("Link").Value),
                                                                StartDate = DateTime.Parse(advert.Element("DisplayBetween").Attribute("Start").Value),
                                                                EndDate = DateTime.Parse(advert.Element("DisplayBetween").Attribute("End").Value),
                                                                SupressDisplayIfOwned = new List<string>((from supresses in advert.Elements("SuppressDisplayIfOwned").Attributes("Range")
                                                                                                          select supresses.Value).ToList())

                                                            }).ToList();
                return descriptors;
            }
            catch
            {
                // Read and parse errors end here as an empty list, so callers get no adverts
                // instead of an exception.
                return new List<SplashScreenDescriptor>();
            }
        }

        private XDocument GetRawXml()
        {
            string rawXml = _remoteStringReader.WaitForDownload();
            XDocument document = XDocument.Parse(rawXml);
            return document;
        }
    }
}
