// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace XDesignerDom
{
    public sealed class Util
    {
        private Util()
        {
        }

        /// <summary>True when the calling method is already further up the call stack.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckRecursion()
        {
            StackTrace trace = new StackTrace(1, false);
            MethodBase caller = trace.GetFrame(0).GetMethod();
            for (int i = 1; i < trace.FrameCount; i++)
                if (trace.GetFrame(i).GetMethod() == caller)
                    return true;
            return false;
        }

        /// <summary>Every integer in the text, e.g. "((-1,2), (3,-4))" gives -1, 2, 3, -4; null for null.</summary>
        public static int[] ToInt32Values(string text)
        {
            if (text == null)
                return null;
            MatchCollection matches = Regex.Matches(text, @"-?\d+");
            int[] values = new int[matches.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = int.Parse(matches[i].Value);
            return values;
        }

        public static bool HasContent(string text)
        {
            return text != null && text.Trim().Length > 0;
        }

        /// <summary>
        /// Pads the strings with the char to one byte length; a character above U+00FF counts as
        /// wideCharBytes bytes.
        /// </summary>
        public static void FixStringByteLength(ArrayList list, int wideCharBytes, char pad)
        {
            int[] lengths = new int[list.Count];
            int max = 0;
            for (int i = 0; i < list.Count; i++)
            {
                foreach (char c in (string)list[i] ?? "")
                    lengths[i] += c > 0xff ? wideCharBytes : 1;
                max = Math.Max(max, lengths[i]);
            }
            for (int i = 0; i < list.Count; i++)
                list[i] = (string)list[i] + new string(pad, max - lengths[i]);
        }

        /// <summary>The widest measured text, in pixels.</summary>
        public static int GetMaxTextViewLength(Font font, IEnumerable texts)
        {
            int max = 0;
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
                foreach (object text in texts)
                    if (text != null)
                        max = Math.Max(max, (int)Math.Ceiling(g.MeasureString(text.ToString(), font).Width));
            return max;
        }
    }
}
