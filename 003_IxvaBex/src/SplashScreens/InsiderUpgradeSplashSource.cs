/*
 * Sets up a dynamic splash source: a web address for the upgrade advert, a packaged fallback
 * image, and a link fetcher built from a base address and a text file address.
 */
using System;

namespace IxvaBex.SplashScreens {
	public class InsiderUpgradeSplashSource : DynamicSplashScreenSource {

		public InsiderUpgradeSplashSource() {
            WebSource = "http://www.tonesite.example/adverts/upgrade/";
            ImageSource = "/IxvaBex;component/Images/MarketingSplashFallback.jpg";

			DynamicLink = new DynamicLinkFetcher( 
								new Uri( "http://www.tonesite.example" ),
								new Uri( "http://www.tonesite.example/adverts/upgrade/link.txt" ) );
		}
	}
}
