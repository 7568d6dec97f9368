/*
 * Turns a grammar template held in UsedGrammar into case-insensitive regexes and pulls the number,
 * dummy and town captures out of an incoming message. A template may hold several alternatives
 * separated by '|'; they are tried in order and the first match wins. The captures come back as
 * one string, each prefixed by a space.
 */
using QrDisplay;
using System;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Web;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Speech.Synthesis;
using System.Media;
using System.Data.SQLite;
using RestSharp;


namespace QrDisplay
{
    public partial class MainModule
    {


        /// <summary>
        /// Returns "" when UsedGrammar is null or empty; otherwise " number dummy town" built from
        /// the named groups, with an absent group adding only its separating space. Example:
        /// template "call {d}" and message "Call 1 2 3 4" give " 1 2 3 4  ".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public string checkRegexUsed(string grammarMsg)
        {
            dynamic catchReturn = "";
            Match regMatch = null;
            string[] regwords = null;
            if (!String.IsNullOrEmpty(UsedGrammar))
            {
                if (UsedGrammar.Contains('|'))
                {
                    regwords = UsedGrammar.Split('|');
                    for (int i = 0; i <= regwords.Length - 1; i++)
                    {
                        // A blank alternative, such as one after a trailing '|', resets the result
                        // to "", so if the loop ends there the method returns "" rather than the
                        // three spaces of a failed match.
                        if (regwords[i].ToString().Trim() == "")
                        {
                            catchReturn = "";
                        }
                        else
                        {

                            // Quotes become spaces and the literal text "\s+" becomes one space;
                            // {d} and {0-9} both expand to a group needing four digit runs
                            // separated by single whitespace characters, while {dummy} and {town}
                            // capture any non-empty text. The pattern is not anchored, so it can
                            // match anywhere in the message. A pattern with invalid regex syntax
                            // makes the Regex constructor throw, and nothing here catches it.
                            string RegPattern = regwords[i].Replace("\"", " ").Replace("\'", " ").Trim().Replace("\\s+", " ").Replace("{d}", "(?<number>[0-9]+\\s[0-9]+\\s[0-9]+\\s[0-9]+)").Replace("{0-9}", "(?<number>[0-9]+\\s[0-9]+\\s[0-9]+\\s[0-9]+)").Replace("{dummy}", "(?<dummy>.+)").Replace("{town}", "(?<town>.+)");
                            grammarMsg = grammarMsg.Replace("\"", " ").Replace("\'", " ").Trim().Replace("\\s+", " ");
                            Regex r = new Regex(RegPattern, RegexOptions.IgnoreCase);

                            regMatch = r.Match(grammarMsg);
                            if (regMatch.Success)
                            {
                                catchReturn = "";
                                catchReturn += " " + regMatch.Groups["number"].Value.Trim();
                                catchReturn += " " + regMatch.Groups["dummy"].Value.Trim();
                                catchReturn += " " + regMatch.Groups["town"].Value.Trim();

                                break;
                            }
                            else
                            {
                                // A failed match has empty groups, so this yields three spaces, not
                                // an empty string.
                                catchReturn = "";
                                catchReturn += " " + regMatch.Groups["number"].Value.Trim();
                                catchReturn += " " + regMatch.Groups["dummy"].Value.Trim();
                                catchReturn += " " + regMatch.Groups["town"].Value.Trim();
                            }
                        }
                    }
                    // Without any match, the value comes from whichever alternative was tried
                    // last.
                    return catchReturn;
                }
                else
                {
                    // Same pattern building as the multi-alternative branch, applied to the whole
                    // template as one pattern.
                    string mainpattern = UsedGrammar.Replace("\"", " ").Replace("\'", " ").Trim().Replace("\\s+", " ").Replace("{d}", "(?<number>[0-9]+\\s[0-9]+\\s[0-9]+\\s[0-9]+)").Replace("{0-9}", "(?<number>[0-9]+\\s[0-9]+\\s[0-9]+\\s[0-9]+)").Replace("{dummy}", "(?<dummy>.+)").Replace("{town}", "(?<town>.+)");
                    grammarMsg = grammarMsg.Replace("\"", " ").Replace("\'", " ").Trim().Replace("\\s+", " ");
                    Regex r = new Regex(mainpattern, RegexOptions.IgnoreCase);

                    regMatch = r.Match(grammarMsg);
                    if (regMatch.Success)
                    {
                        catchReturn = "";
                        catchReturn += " " + regMatch.Groups["number"].Value.Trim();
                        catchReturn += " " + regMatch.Groups["dummy"].Value.Trim();
                        catchReturn += " " + regMatch.Groups["town"].Value.Trim();


                        return catchReturn;
                    }
                    else
                    {
                        catchReturn = "";

                        catchReturn += " " + regMatch.Groups["number"].Value.Trim();
                        catchReturn += " " + regMatch.Groups["dummy"].Value.Trim();
                        catchReturn += " " + regMatch.Groups["town"].Value.Trim();


                        return catchReturn;
                    }




                }
            }
            else
            {

                // catchReturn still holds its initial empty string here.
                return catchReturn;
            }


        }


    }

}
