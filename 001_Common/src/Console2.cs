using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Various methods to make writing to the Console easier.
    /// </summary>
    public static class Console2
    {
        #region vars

        private static bool _writeDone = true;

        #endregion vars

        #region fc

        /// <summary>
        /// Gets a console color that can be used in an <see cref="Write"/>
        /// message.
        /// </summary>
        /// <param name="cc">Color wanted.</param>
        /// <returns>ConsoleColor.</returns>
        public static ConsoleColor Fc(ConsoleColor cc)
        {
            // Returns its argument unchanged.
            return cc;
        }

        #endregion fc

        #region write

        /// <summary>
        /// Write a message without a newline at the end.
        /// </summary>
        /// <param name="msg">Message to write.</param>
        public static void Write(string msg)
        {
            WriteLine(msg, false);
        }

        /// <summary>
        /// Write a specified message to the console and then a line separator.
        /// </summary>
        /// <param name="msg">Message to write.</param>
        /// <param name="newLine">Whether or not to put a newline
        /// character at the end of the message.</param>
        /// <param name="respectOtherThreads">Whether or not to wait for other
        /// <see cref="WriteLine"/> calls on other threads. This should not
        /// be used on main thread, for context use only.</param>
        public static void WriteLine(string msg, bool newLine = true, bool respectOtherThreads = false)
        {
            // A null message writes nothing, not even the newline.
            if (msg == null) { return; }

            // Only callers passing true wait for the flag, and each takes it atomically. Every call
            // clears it, so an unwaiting write can still run beside a waiting one.
            if (respectOtherThreads)
            {
                while (!Interlocked.CompareExchange(ref _writeDone, false, true))
                {
                    Thread.Sleep(1);
                }
            }
            // Marks a write in progress. Every path that returns after this point must set it back
            // to true.
            _writeDone = false;

            // A simple message that needs no formatting.
            if (!msg.Contains("<%"))
            {
                Console.Write(msg);
                if (newLine) { Console.WriteLine(""); }
                _writeDone = true;
                return;
            }

            // https://stackoverflow.com/questions/12176250/find-all-positions-of-a-substring-in-a-larger-string-in-c-sharp
            // A "<%" with no "%>" after it is no marker and is written as it stands.
            var allIndexes = msg.AllIndexesOf("<%").Where(ind => msg.IndexOf("%>", ind + 2) >= 0);

            if (allIndexes.Any())
            {
                // Sized to the number of "<%" occurrences, which is also how many entries the loop
                // below fills.
                var strippedSections = new StartEndColor[allIndexes.Count()];

                var colorTriples = from ind in allIndexes
                                   let endInd = msg.IndexOf("%>", ind + 2)
                                   select (ind, endInd, stripColor: msg.Substring(ind + 2, endInd - ind - 2));

                var sectionIndex = 0;
                foreach (var (ind, endInd, stripColor) in colorTriples)
                {
                    strippedSections[sectionIndex].StartPos = ind;
                    strippedSections[sectionIndex].EndPos = endInd;
                    strippedSections[sectionIndex].Color = stripColor;
                    sectionIndex++;
                }

                sectionIndex = 0;
                for (var i = 0; i < msg.Length; ++i)
                {
                    // skip section if part of next substring is found
                    var inColorSection = (sectionIndex < strippedSections.Length
                                && i >= strippedSections[sectionIndex].StartPos
                                && i <= strippedSections[sectionIndex].EndPos + 2);

                    if (inColorSection)
                    {
                        // "B-" anywhere in the marker selects the background. "Default" resets the
                        // colours; any other unparsable name falls back to Gray for either colour.
                        if (strippedSections[sectionIndex].Color.Contains("B-"))
                        {
                            // Parsing ignores case, so "<%red%>" and "<%Red%>" give the same
                            // colour.
                            if (Enum.TryParse(strippedSections[sectionIndex].Color.Replace("B-", "")
                                , true, out ConsoleColor cc))
                            {
                                Console.BackgroundColor = cc;
                            }
                            else
                            {
                                Console.BackgroundColor = ConsoleColor.Gray;
                            }
                        }
                        else
                        {
                            if (Enum.TryParse(strippedSections[sectionIndex].Color.Replace("B-", "")
                                , true, out ConsoleColor cc) || strippedSections[sectionIndex].Color == "Default")
                            {
                                // This comparison is case-sensitive, unlike the parse above.
                                if (strippedSections[sectionIndex].Color != "Default")
                                {
                                    Console.ForegroundColor = cc;
                                }
                                else
                                {
                                    Console.ResetColor();
                                }
                            }
                            else
                            {
                                Console.ForegroundColor = ConsoleColor.Gray;
                            }
                        }

                        // Skips the whole marker. For "<%Red%>x" StartPos is 0 and EndPos is 5, so
                        // i becomes 6 and the loop's ++i lands on 'x' at 7.
                        i += strippedSections[sectionIndex].EndPos
                            - strippedSections[sectionIndex].StartPos + 1;

                        sectionIndex++;
                    }
                    else
                    {
                        Console.Write(msg[i]);
                    }
                }
                // Restores the default colours so a colour set in this message does not carry into
                // later output.
                Console.ResetColor();
            }
            else
            {
                Console.Write(msg);
            }

            if (newLine) { Console.WriteLine(""); }

            _writeDone = true;
        }

        /// <summary>
        /// Write a specified message to the console and then write a
        /// line seperator directly to the console buffer.
        /// NOTE: Does not support colors, use Console.Write.
        /// </summary>
        /// <param name="msg">Message to write.</param>
        /// <param name="newLine">Whether or not to put a newline
        /// character at the end of the message.</param>
        public static void WriteLineFast(string msg, bool newLine = true)
        {
            // The window size is used only as the buffer size for the standard output stream.
            var windowHeight = Console.WindowHeight;
            var windowWidth = Console.WindowWidth;

            if (newLine)
            {
                // Appends a bare "\n" rather than Environment.NewLine.
                msg += "\n";
            }

            // Bytes use Encoding.Default and may not match the console's own output encoding.
            var bytes = Encoding.Default.GetBytes(msg);

            // The stream is disposed after each call, so every write opens a new one.
            using (var stdout = Console.OpenStandardOutput(windowHeight * windowWidth))
            {
                stdout.Write(bytes, 0, bytes.Length);
            }
        }

        #endregion write

        #region misc

        /// <summary>
        /// Given a string, return all indexes in that string at which point
        /// a given value occurred.
        /// </summary>
        /// <param name="str">Given string.</param>
        /// <param name="value">What substring to detect in given string.</param>
        /// <returns>Indexes where substring occurs.</returns>
        private static IEnumerable<int> AllIndexesOf(this string str, string value)
        {
            // An empty value would match at every index without advancing, so it is rejected.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("the string to find may not be empty", "value");
            }

            var index = 0;
            while (true)
            {
                index = str.IndexOf(value, index);
                if (index == -1)
                {
                    break;
                }

                yield return index;

                // Searching resumes after the match, so overlapping occurrences are not reported.
                index += value.Length;
            }
        }

        #endregion misc

        private struct StartEndColor
        {
            #region vars

            public string Color;
            public int EndPos;
            public int StartPos;

            #endregion vars
        }
    }
}
