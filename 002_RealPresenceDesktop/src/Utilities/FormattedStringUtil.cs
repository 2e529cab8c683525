using System;
using System.Text;
using System.Windows.Documents;

namespace RealPresenceDesktop.Utilities
{
    /// <summary>
    /// Turns a text with simple markup into WPF inlines for a TextBlock: &lt;Bold&gt;,
    /// &lt;Italic&gt; and &lt;Underline&gt; (or &lt;b&gt;, &lt;i&gt;, &lt;u&gt;) around text, which
    /// may nest, and &lt;LineBreak/&gt; (or &lt;br/&gt;) or a newline for a line break. Tag names
    /// are matched without regard to case; a tag left open runs to the end of the text, and any
    /// other tag is kept as text.
    /// </summary>
    public static class FormattedStringUtil
    {
        public static Inline Traverse(string value)
        {
            Span span = new Span();
            if (!string.IsNullOrEmpty(value))
            {
                int pos = 0;
                Parse(value, ref pos, span.Inlines, null);
            }
            return span;
        }

        /// <summary>
        /// Adds the inlines of text from pos to target, up to the closing tag of closingName (or
        /// the end when it is null), and leaves pos after that closing tag.
        /// </summary>
        private static void Parse(string text, ref int pos, InlineCollection target, string closingName)
        {
            StringBuilder run = new StringBuilder();
            while (pos < text.Length)
            {
                char c = text[pos];
                if (c == '\n')
                {
                    Flush(run, target);
                    target.Add(new LineBreak());
                    pos++;
                    continue;
                }
                if (c == '\r')
                {
                    pos++;
                    continue;
                }
                if (c == '<')
                {
                    int end = text.IndexOf('>', pos);
                    if (end > pos)
                    {
                        string tag = text.Substring(pos + 1, end - pos - 1).Trim();
                        string name = tag.TrimStart('/').TrimEnd('/').Trim();
                        bool isClosing = tag.StartsWith("/", StringComparison.Ordinal);
                        bool isEmpty = tag.EndsWith("/", StringComparison.Ordinal);

                        if (isClosing && closingName != null && IsSameTag(name, closingName))
                        {
                            Flush(run, target);
                            pos = end + 1;
                            return;
                        }
                        if (!isClosing && IsLineBreak(name))
                        {
                            Flush(run, target);
                            target.Add(new LineBreak());
                            pos = end + 1;
                            continue;
                        }
                        if (!isClosing && !isEmpty)
                        {
                            Span span = CreateSpan(name);
                            if (span != null)
                            {
                                Flush(run, target);
                                pos = end + 1;
                                Parse(text, ref pos, span.Inlines, name);
                                target.Add(span);
                                continue;
                            }
                        }
                    }
                }
                run.Append(c);
                pos++;
            }
            Flush(run, target);
        }

        private static Span CreateSpan(string name)
        {
            switch (Canonical(name))
            {
                case "bold":
                    return new Bold();
                case "italic":
                    return new Italic();
                case "underline":
                    return new Underline();
                default:
                    return null;
            }
        }

        private static bool IsLineBreak(string name)
        {
            return Canonical(name) == "linebreak";
        }

        private static bool IsSameTag(string name, string openingName)
        {
            return Canonical(name) == Canonical(openingName);
        }

        private static string Canonical(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "b":
                case "bold":
                    return "bold";
                case "i":
                case "italic":
                    return "italic";
                case "u":
                case "underline":
                    return "underline";
                case "br":
                case "linebreak":
                    return "linebreak";
                default:
                    return name.ToLowerInvariant();
            }
        }

        private static void Flush(StringBuilder run, InlineCollection target)
        {
            if (run.Length > 0)
            {
                target.Add(new Run(run.ToString()));
                run.Length = 0;
            }
        }
    }
}
