namespace RealPresenceDesktop.Model.ErrorManager
{
    /// <summary>
    /// One entry of the error table: the name the engine reports, its category and code, and the
    /// short and long texts shown to the user.
    /// </summary>
    public class ErrorMessage
    {
        public string Name { get; set; }

        public ErrorCatetory Catetory { get; set; }

        public int ErrorCode { get; set; }

        public string BreifMessage { get; set; }

        public string DetailMessage { get; set; }

        /// <summary>
        /// All fields on one line, for the log.
        /// </summary>
        public string Dump()
        {
            return string.Format("ErrorMessage: name={0}, catetory={1}, code={2}, brief={3}, detail={4}",
                Name, Catetory, ErrorCode, BreifMessage, DetailMessage);
        }

        public override string ToString()
        {
            return Dump();
        }
    }
}
