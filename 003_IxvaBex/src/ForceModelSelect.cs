using System.Windows;

namespace IxvaBex
{
    /// <summary>
    /// Shown on construction after a firmware update in a build that is not for mass production
    /// (a distributor's): the amp must then be set to its model, which the settings window offers
    /// in such builds.
    /// </summary>
    public class ForceModelSelect
    {
        public ForceModelSelect()
        {
            // The message is shown last, so it sits on top of the settings window.
            App.UI.toolbar.ShowSettingsPopoutWindow();
            new MessageWindow(EducationalInfo.DistributorModelSelectInfo, "DISTRIBUTOR ONLY:: MODEL SELECT", MessageBoxButton.OK);
        }
    }
}
