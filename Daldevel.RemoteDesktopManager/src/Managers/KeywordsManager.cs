using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The tags (keywords) of entries. An entry keeps its tags in one text, separated by spaces;
    /// a tag that holds spaces is written between double quotes.
    /// </summary>
    public static class KeywordsManager
    {
        /// <summary>
        /// The tags of the given text, all set.
        /// </summary>
        public static List<Keyword> GetKeywords(string currentKeywords)
        {
            return SplitKeywords(currentKeywords).Select(k => new Keyword(k, true)).ToList();
        }

        /// <summary>
        /// The tags of the given text followed by those that the entries hold and the text does
        /// not, each once (ignoring case); the first are set, the others not.
        /// </summary>
        public static List<Keyword> GetKeywords(string currentKeywords, Connection[] connections)
        {
            var keywords = GetKeywords(currentKeywords);
            var known = new HashSet<string>(keywords.Select(k => k.Value), StringComparer.OrdinalIgnoreCase);

            foreach (var connection in connections ?? new Connection[0])
            {
                foreach (var value in SplitKeywords(connection?.MetaInformation?.Keywords))
                {
                    if (known.Add(value))
                    {
                        keywords.Add(new Keyword(value, false));
                    }
                }
            }

            return keywords;
        }

        /// <summary>
        /// The tags of the text, each once (ignoring case), in their order.
        /// </summary>
        public static List<string> SplitKeywords(string keywords)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(keywords))
            {
                return result;
            }

            var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var current = new StringBuilder();
            bool quoted = false;

            void Add()
            {
                var value = current.ToString().Trim();
                current.Clear();
                if (value.Length > 0 && known.Add(value))
                {
                    result.Add(value);
                }
            }

            foreach (char c in keywords)
            {
                if (c == '"')
                {
                    Add();
                    quoted = !quoted;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    Add();
                }
                else
                {
                    current.Append(c);
                }
            }
            Add();

            return result;
        }
    }
}
