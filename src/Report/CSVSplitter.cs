/*
 * Splits one line of comma-separated text into its fields, honouring double-quoted fields. Split
 * resets the shared static cursor, then pulls fields from GetNextItem, which reads characters
 * through GetNextChar. GetNextChar either consumes a character or only peeks at it. The EOS and
 * EOL flags carry the end-of-input and end-of-line state between these calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Report
{
    public static class CSVSplitter
    {
        public static string[] Split(string s)
        {
            // All five static fields must be reset here, because the other two methods read and
            // advance them across calls.
            _s = s;
            _length = _s.Length;
            _index = 0;
            EOS = false;
            EOL = false;

            List<string> result = new List<string>();

            // The loop stops at the first null. That happens at end of input, or on the call right
            // after a line break, so "a,b\nc" yields only ["a","b"].
            for (string item = GetNextItem(); item != null; item = GetNextItem())
            {
                result.Add(item);
            }

            return result.ToArray();
        }

        private static string GetNextItem()
        {
            if (EOL)
            {
                EOL = false;
                return null;
            }

            bool quoted = false;
            bool startQuote = true;
            bool endquote = false;

            StringBuilder builder = new StringBuilder();

            while (true)
            {
                char ch = GetNextChar(true);

                if (EOS)
                {
                    // An empty final field is dropped, so "a," gives ["a"] and "" gives an empty
                    // array.
                    return builder.Length > 0 ? builder.ToString() : null;
                }

                if ((endquote || !quoted) && (ch == ','))
                {
                    return builder.ToString();
                }

                // \r\n must be handled as one
                if ((startQuote || endquote || !quoted) && (ch == '\n' || ch == '\r'))
                {
                    // \n eoln, \r\n eoln or \r eoln?
                    EOL = true;
                    // Peek first, so a lone \r leaves the next character unread.
                    if (ch == '\r' && GetNextChar(false) == '\n') GetNextChar(true);
                    return builder.ToString();
                }

                // hit quote
                if (startQuote && ch == ' ')
                {
                    // ignore whitespace on start
                    continue;
                }
                else if (startQuote && ch == '"')
                {
                    quoted = true;
                    startQuote = false;
                }
                else if (startQuote)
                {
                    startQuote = false;
                    builder.Append(ch);
                }
                else
                {
                    // Inside quotes, a doubled quote keeps one quote: "b""c" gives b"c. A single
                    // quote closes the field and is dropped.
                    if (ch == '"' && quoted)
                    {
                        // peak at next char
                        // if another ", add one to result and eat both the "s
                        // otherwise, set endquote = true (and ignore this ")
                        if (GetNextChar(false) == '"')
                        {
                            GetNextChar(true);
                        }
                        else
                        {
                            endquote = true;
                            continue;
                        }
                    }
                    builder.Append(ch);
                }
            }
        }

        /// <summary>
        /// With eat false, this only peeks. Past the end, it sets EOS and returns '\0'.
        /// </summary>
        private static char GetNextChar(bool eat)
        {
            if (_index >= _length)
            {
                EOS = true;
                return '\0';
            }
            char ch = _s[_index];
            if (eat)
            {
                _index++;
            }
            return ch;
        }
        
        static string _s;
        static int _length;
        static int _index;
        static bool EOS;
        static bool EOL;
    }
}
