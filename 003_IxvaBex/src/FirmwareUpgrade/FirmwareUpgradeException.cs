/*
 * Declares an exception type whose constructors pass their arguments unchanged to the matching
 * System.Exception constructors.
 */
namespace IxvaBex.FirmwareUpgrade
{
    public class FirmwareUpgradeException : System.Exception
    {
        public FirmwareUpgradeException()
            :base()
        {
        }

        public FirmwareUpgradeException(string message)
            :base(message)
        {
        }

        /// <summary>
        /// Stores the causing exception as InnerException, so a wrapped lower-level failure stays
        /// reachable.
        /// </summary>
        public FirmwareUpgradeException(string message, System.Exception innerException)
            :base(message, innerException)
        {
        }
    }

}
