using System.Collections.Generic;
using System.Text;

namespace Daldevel.Utils
{
    /// <summary>
    /// Reading of RTF (formatted) text.
    /// </summary>
    public static class RtfHelper
    {
        /// <summary>
        /// Groups whose text is not part of the document (font and colour tables, pictures, ...).
        /// </summary>
        private static readonly HashSet<string> skippedDestinations = new HashSet<string>
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "object", "header", "footer",
            "headerl", "headerr", "footerl", "footerr", "footnote", "listtable", "listoverridetable",
            "rsidtbl", "generator", "themedata", "colorschememapping", "latentstyles", "datastore",
            "xmlnstbl", "filetbl", "revtbl", "fldinst"
        };

        /// <summary>
        /// The plain text of an RTF document: its characters, paragraphs and line breaks as new
        /// lines, tabs as tabs; formatting and the tables of fonts, colours and styles are
        /// dropped. Text that is not RTF is returned as it is; null gives an empty text.
        /// </summary>
        public static string ToText(string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
            {
                return string.Empty;
            }
            // Leading whitespace is allowed before the RTF header. Any other input is returned
            // unchanged, without being parsed.
            if (!rtf.TrimStart().StartsWith("{\\rtf"))
            {
                return rtf;
            }

            var text = new StringBuilder();
            var ansi = Encoding.GetEncoding(1252);
            var skipStack = new Stack<bool>();
            var unicodeSkipStack = new Stack<int>();
            bool skip = false;
            int unicodeSkip = 1;
            int pendingSkip = 0;
            // Bytes from \'hh are gathered here and decoded in one piece. They are flushed before
            // any other output so the text keeps its order.
            var bytes = new List<byte>();

            void FlushBytes()
            {
                if (bytes.Count > 0)
                {
                    text.Append(ansi.GetString(bytes.ToArray()));
                    bytes.Clear();
                }
            }

            // Flushing first keeps the bytes that came earlier ahead of this character. While
            // skipping, the character is dropped, but the flush still takes place.
            void AppendChar(char c)
            {
                FlushBytes();
                if (!skip)
                {
                    text.Append(c);
                }
            }

            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    FlushBytes();
                    skipStack.Push(skip);
                    unicodeSkipStack.Push(unicodeSkip);
                    i++;
                }
                else if (c == '}')
                {
                    FlushBytes();
                    // A '}' without a matching '{' resets the state to no skipping and a fallback
                    // count of 1, instead of failing.
                    skip = skipStack.Count > 0 ? skipStack.Pop() : false;
                    unicodeSkip = unicodeSkipStack.Count > 0 ? unicodeSkipStack.Pop() : 1;
                    i++;
                }
                else if (c == '\\')
                {
                    i++;
                    if (i >= rtf.Length)
                    {
                        break;
                    }
                    char next = rtf[i];
                    // An escaped brace or backslash counts as one fallback character when one is
                    // pending.
                    if (next == '\\' || next == '{' || next == '}')
                    {
                        if (pendingSkip > 0)
                        {
                            pendingSkip--;
                        }
                        else
                        {
                            AppendChar(next);
                        }
                        i++;
                    }
                    else if (next == '*')
                    {
                        // An optional destination that a reader may ignore.
                        skip = true;
                        i++;
                    }
                    else if (next == '\'')
                    {
                        // A character of the ANSI code page, as two hexadecimal digits.
                        if (i + 2 < rtf.Length && int.TryParse(rtf.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out int code))
                        {
                            if (pendingSkip > 0)
                            {
                                pendingSkip--;
                            }
                            else if (!skip)
                            {
                                bytes.Add((byte)code);
                            }
                        }
                        // The quote and both digits are always passed over, even when they are not
                        // valid hex.
                        i += 3;
                    }
                    else if (char.IsLetter(next))
                    {
                        // A control word is a run of letters, then an optional signed number, then
                        // at most one space. That space ends the word and is not text.
                        int start = i;
                        while (i < rtf.Length && char.IsLetter(rtf[i]))
                        {
                            i++;
                        }
                        string word = rtf.Substring(start, i - start);
                        int paramStart = i;
                        if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i])))
                        {
                            i++;
                            while (i < rtf.Length && char.IsDigit(rtf[i]))
                            {
                                i++;
                            }
                        }
                        int? parameter = i > paramStart ? int.Parse(rtf.Substring(paramStart, i - paramStart)) : (int?)null;
                        if (i < rtf.Length && rtf[i] == ' ')
                        {
                            i++;
                        }

                        FlushBytes();
                        // Destinations are checked first. They set skip for the rest of the
                        // current group, and the '}' that closes the group restores the previous
                        // state.
                        if (skippedDestinations.Contains(word))
                        {
                            skip = true;
                        }
                        else if (word == "par" || word == "line" || word == "row")
                        {
                            AppendChar('\n');
                        }
                        else if (word == "tab" || word == "cell")
                        {
                            AppendChar('\t');
                        }
                        else if (word == "uc" && parameter.HasValue)
                        {
                            unicodeSkip = parameter.Value;
                        }
                        else if (word == "u" && parameter.HasValue)
                        {
                            int value = parameter.Value < 0 ? parameter.Value + 65536 : parameter.Value;
                            AppendChar((char)value);
                            // The count is set after the character is appended, so the fallback
                            // text that follows is dropped.
                            pendingSkip = unicodeSkip;
                        }
                    }
                    else
                    {
                        // Control symbols: "\~" is a non-breaking space, "\-" and "\_" hyphens.
                        if (next == '~')
                        {
                            AppendChar('\u00A0');
                        }
                        else if (next == '_')
                        {
                            AppendChar('-');
                        }
                        else if (next == '\r' || next == '\n')
                        {
                            AppendChar('\n');
                        }
                        // Only the single symbol character is consumed. A "\-" and any symbol not
                        // handled above produce no text.
                        i++;
                    }
                }
                else if (c == '\r' || c == '\n')
                {
                    // Line breaks in the RTF source are only layout, so new lines come only from
                    // \par, \line and \row.
                    i++;
                }
                else
                {
                    // A plain character uses up a pending fallback slot before it can reach the
                    // text.
                    if (pendingSkip > 0)
                    {
                        pendingSkip--;
                    }
                    else if (!skip)
                    {
                        FlushBytes();
                        text.Append(c);
                    }
                    i++;
                }
            }

            FlushBytes();
            // Trim removes the new lines left by a leading or trailing \par, along with any other
            // surrounding whitespace.
            return text.ToString().Trim();
        }
    }
}
