namespace RealPresenceDesktop.Model.ErrorManager
{
    /// <summary>
    /// Turns an error name reported by an engine into the message the user sees.
    /// </summary>
    public interface IErrorManager
    {
        /// <summary>
        /// Returns the table entry for the name under the category, or null when there is none.
        /// </summary>
        ErrorMessage CreateErrorMessage(ErrorCatetory catetory, string errorName);
    }
}
