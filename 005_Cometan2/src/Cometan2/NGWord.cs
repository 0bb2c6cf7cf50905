/*
 * Stores a word filter as two public lists: literal entries in words and compiled patterns in
 * regexs, both filled through Add. The static IsNG checks a string against lists passed to it,
 * literals first, then patterns, and returns true on the first kind that hits.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cometan2
{
    public class NGWord{
        public List<string> words;
        public List<Regex> regexs;
        public NGWord()
        {
            words = new List<string>();
            regexs = new List<Regex>();
        }

            public bool Add(string str, bool re)
            {
                if (String.IsNullOrWhiteSpace(str))
                {
                    return false;
                }

                // With re set the text is compiled as a pattern, and a compile failure returns
                // true to tell the caller. Every other path, including blank input, returns false.
                if (re)
                { 
                    Regex r;
                    try
                    {
                        r = new Regex(str);
                    }
                    catch
                    {
                        return true;
                    }
                    regexs.Add(r);
                    return false;
                }


                words.Add(str);
                return false;
            }




        public static bool IsNG(String str, List<String> wordlist, List<Regex> reglist)
        {


            bool result = false;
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

            // Patterns are reached only when no literal matched. A string is flagged if any
            // pattern matches anywhere in it.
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
