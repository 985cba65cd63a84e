namespace IxvaBex.Utilities
{
    /// <summary>
    /// Lets callers check whether a user action is still outstanding before prompting for it again.
    /// </summary>
    public interface IActionChecker
    {
        /// <summary>
        /// Lets external classes know whether a given action is required.
        /// Intended for this application to know whether a user has performed a given action e.g. clicking a given control.
        /// </summary>
        /// <returns>True if the action is required, or false if
        /// the application has already identified that the user has performed said action.</returns>
        bool IsActionRequired();
    }
}
