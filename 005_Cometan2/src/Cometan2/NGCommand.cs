/*
 * Keeps a filter made of plain substrings and compiled regular expressions, and tests text against
 * it. Add sorts each non-blank entry into one of the two public lists. The static IsNG takes those
 * lists back as arguments and reports whether a string contains any substring or matches any
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cometan2
{
    public class NGCommand{
        public List<string> command;
        public List<Regex> regexs;
        public NGCommand()
        {
            command = new List<string>();
            regexs = new List<Regex>();
        }

            /// <summary>
            /// Returns true only when re is set and the pattern fails to compile. Blank input,
            /// valid patterns and literals all return false, so the result flags a rejected pattern
            /// rather than success.
            /// </summary>
            public bool Add(string str, bool re)
            {
                if (String.IsNullOrWhiteSpace(str))
                {
                    return false;
                }

                if (re)
                { 
                    Regex r;
                    try
                    {
                        r = new Regex(str);
                    }
                    catch
                    {
                        // Any exception from building the Regex lands here, and nothing is added
                        // to either list.
                        return true;
                    }
                    regexs.Add(r);
                    return false;
                }


                command.Add(str);
                return false;
            }




        public static bool IsNG(String str, List<String> wordlist, List<Regex> reglist)
        {

            bool result = false;
            // Substring checks run first. A hit returns before any pattern is tried, and with both
            // lists empty the result stays false.
            Parallel.ForEach(wordlist, (word, state) =>
            {
                if (str.Contains(word))
                {
                    result = true;
                    state.Break();
                }
            });
            if (result)
            {
                return true;
            }

            Parallel.ForEach(reglist, (reg, state) =>
            {
                if (reg.IsMatch(str))
                {
                    result = true;
                    state.Break();
                }
            });
            return result;
        }
    }
}
