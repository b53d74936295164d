/*
 * Reads a named value out of a parameter string. GetParm finds the first occurrence of an item
 * name and looks at the character right after it. It returns the text up to the matching closing
 * delimiter and can also cut the item and its value out of the string. The two shorter overloads
 * forward to the full one with removal turned off.
 */
using System;
using System.Collections.Generic;

namespace TelriNia.Xrm.Common
{
    public static class Utility
    {

        //
        //      Function: 	GetParm
        //
        //      String:    parameter string to search
        //      DefaultItem: default value to return
        //      Remove:    if true, item and associated results are extracted
        //      Item:      item looking for
        //      Value:     value of the item
        //
        public static int GetParm(ref string text, string item, string defaultItem, bool remove, out string value)
        {

            int i = -1;
            int j;
            int k;
            string ch;
            int QuoteMatch;
            string tempchar;

            // Starts as the default, so an item that is missing or sits at the very end of the
            // text yields defaultItem; a null text or item yields null instead.
            value = defaultItem;

            if ((text != null) && (item != null))
            {
                // Only the first occurrence counts. This index is also the return value, or -1
                // when the item is absent or an input is null.
                i = text.IndexOf(item);
                j = -1;
                if (i != -1)
                {
                    k = i + item.Length;
                    if (k < text.Length)
                    {
                        ch = text.Substring(k, 1);

                        switch (ch)
                        {
                            // The character after the item opens the value and the next identical
                            // character closes it, e.g. text "a:x:b" with item "a" gives k=2, j=3
                            // and value "x".
                            case ":":
                            case "=":
                            case "]":
                            case "}":
                                j = text.IndexOf(ch, k = k + 1);
                                break;
                            // Quoted values run to the next matching quote of the same kind.
                            case "'":
                                j = text.IndexOf("'", k = k + 1);
                                break;
                            case "\"":
                                j = text.IndexOf(@"""", k = k + 1);
                                break;
                            // Braces nest: the counter tracks depth, so "opt{a{b}c}" with item
                            // "opt" yields "a{b}c". The loop leaves j one past the closing brace,
                            // hence j - 1.
                            case "{":
                                QuoteMatch = 1;
                                j = k = k + 1;
                                while ((j < text.Length) && (QuoteMatch > 0))
                                {
                                    tempchar = text.Substring(j, 1);
                                    if (tempchar == "{")
                                        QuoteMatch = QuoteMatch + 1;
                                    else if (tempchar == "}")
                                        QuoteMatch = QuoteMatch - 1;
                                    j = j + 1;
                                }
                                // An unbalanced brace makes the value run to the end of the text.
                                if (QuoteMatch > 0)
                                    j = text.Length;
                                else
                                    j = j - 1;
                                break;
                            default:
                                // putting in a space will cause Quote="something" to only be Quote="some
                                j = text.IndexOf("}", k);
                                break;
                        }

                        // A missing closing delimiter means the value runs to the end of the text.
                        if (j == -1)
                            j = text.Length;
                        value = text.Substring(k, j - k);
                    }
                    else
                    {
                        // The item ends the text, so there is no value to read and removal takes
                        // only the item itself.
                        j = text.Length - 1;
                    }

                    if (remove)
                    {
                        if (j >= text.Length)
                            j = text.Length - 1;
                        // Removes from the item start through j inclusive: the name, the value and
                        // its closing delimiter. j is clamped first because it can equal
                        // text.Length when the value was unclosed.
                        text = text.Remove(i, j - i + 1);
                    }
                }
            }
            else
            {
                value = null;
            }

            return (i);
        }

        //
        //      Function: 	GetParm
        //
        //      String:    parameter string to search
        //      Item:      item looking for
        //      Value:     value of the item
        //
        public static int GetParm(ref string text, string defaultItem, string item, out string value)
        {
            // Callers pass the default before the item here; the arguments are reordered for the
            // full overload and nothing is removed.
            return GetParm(ref text, item, defaultItem, false, out value);
        }

        //
        //      Function: 	GetParm
        //
        //      String:    parameter string to search
        //      Item:      item looking for
        //      Value:     value of the item
        //
        public static int GetParm(ref string text, string item, out string value)
        {
            // Uses an empty string as the default, with no removal.
            return GetParm(ref text, item, "", false, out value);
        }

    }
}
