/*
 * Sets up the base dynamic splash source with a web location, a fallback image packaged in the
 * app, and a link fetcher built from two fixed URIs.
 */
using System;

namespace IxvaBex.SplashScreens
{
    public class MarketingSplashSource : DynamicSplashScreenSource
    {
        public MarketingSplashSource() : base()
        {
            WebSource = @"http://www.promo-insider.example/adverts/promo/";
            ImageSource = @"/IxvaBex;component/Images/MarketingSplashFallback.jpg";
            DynamicLink = new DynamicLinkFetcher(new Uri(@"http://www.amp-dealers.example/dealers/distributors.php"),
                new Uri(@"http://www.promo-insider.example/adverts/promo/link.txt"));
        }
    }
}
