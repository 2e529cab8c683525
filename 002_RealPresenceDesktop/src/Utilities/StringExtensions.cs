using System.Text;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// String helpers used by the views.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The text with every white-space character (blanks, tabs, line breaks) taken out, as a
        /// licence number or key pasted from a mail or a document may carry them: " AB C\r\n"
        /// gives "ABC". Null stays null.
        /// </summary>
        public static string ExceptBlanks(this string text)
        {
            if (text == null)
            {
                return null;
            }
            StringBuilder builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
