using System.Collections.Generic;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace TelriNia.Xrm.Common
{
   public static class Utility
   {
      /// <summary>
      /// Many items can be specified either as a substring containing the item or as delimited strings. For example, the following 
      /// are equivalent:
      /// --myitem All the text to the end of this line
      /// --myitem=All the text to the end of this line
      /// --myitem="All the text to the end of this line"
      /// --myitem ['All the text to the end of this line']
      /// --myitem[[All the text to the end of this line]]
      /// 
      /// The calling function uses this routine to determine this. It passes in the text of the architecture and asks for the value of a given 
      /// item (for example, "item=". This routine returns a position if the item is present in the first text and the value in the 
      /// last parameter. For example, if text="--input1 myfile.xaml," and the caller asks for "--input1"", out value="myfile.xaml," 
      /// and the return value is the position (0). If text="--input1=myfile.xaml," then out value="myfile.xaml,."
      /// </summary>
      /// <param name="text">String with parms to be parsed.</param>
      /// <param name="item">Item to be searched for.</param>
      /// <param name="remove">True, if the item is to be removed from the string, false otherwise. For example, if text is "--nbs" 
      /// and the item is "--", then remove will strip that "--". This option is useful when there are multiple values on a line, as 
      /// is true with input parms.</param>
      /// <param name="value">On return, the substring mentioned above.</param>
      /// <returns>Position of item or -1, if not there.</returns>
      public static int GetParm (ref string text, string item, string defaultItem, bool remove, out string value)
      {
         int tPos = -1;
         value = defaultItem;

         if (text != null && item != null)
         {
            // Only the first occurrence of item is used.
            tPos = text.IndexOf(item);
            int delimPos = -1;
            if(tPos != -1)
            {
               int startPos = tPos + item.Length;
               // See if we have reached the end of file.
               if (startPos < text.Length)
               {
                   string delim = text.Substring(startPos, 1);
                   // The character right after item picks how far the value runs.
                   switch (delim)
                   {
                        // For CR or LF, the value starts after that character and runs to the next
                        // occurrence of the same character.
                        case "\r":  // Two characters represent a CRLF (another is LF)
                        case "\n":
                            delimPos = text.IndexOf(delim, ++startPos);
                            break;
                        // Only CR ends this value, so LF-only text runs to the end.
                        case " ":   // All the text to the end of the line
                            delimPos = text.IndexOf("\r", ++startPos);
                            break;
                        case "\"":
                            delimPos = text.IndexOf("\"", ++startPos);
                            break;
                        case "'":
                            delimPos = text.IndexOf("'", ++startPos);
                            break;
                        case "[":
                            int openCount = 1;
                            // Nesting is counted. For "a[b[c]]d" with item "a", value is "b[c]"
                            // and delimPos ends on the last "]".
                            for(delimPos = ++startPos; delimPos < text.Length  &&  openCount > 0; delimPos++)
                            {
                                string chr = text.Substring(delimPos, 1);
                                if (chr == "[")
                                {
                                    openCount++;
                                }
                                else if (chr == "]")
                                {
                                    openCount--;
                                }
                            }

                            if (openCount > 0)
                                delimPos = text.Length;         // No closing delim, so use the rest of the file
                            else
                                delimPos--;         // delimPos was after the delim, so back up
                            break;
                        // startPos is not advanced, so this character becomes the first character
                        // of value.
                        default:                    // No delimiter at all, ends with CR
                            delimPos = text.IndexOf("\r", startPos);
                            break;
                    }

                   // When no closing delimiter is found, the value runs to the end of text.
                   if (delimPos == -1)
                   {
                        delimPos = text.Length;     // No delimiter at all, so use last position in file
                   }

                   value = text.Substring(startPos, delimPos - startPos);
               }
               else
                   delimPos = text.Length - 1;

               // The value has been read in and the array is in place.
               if (remove)
               {
                  // The -1 is because otherwise the last character of item is removed
                  // The +1 is because it's not in the way indices are used (e.g., a string of length 1 has a last index of 0
                   if(delimPos >= text.Length)
                    delimPos= text.Length - 1;
                  // Removes item, delimiters and value together. For "--a\"x\" y" with item "--a",
                  // value is "x" and text becomes " y".
                  text = text.Remove (tPos, delimPos - tPos + 1);
               }

           }
        } else {
         // Null text or item gives null, not defaultItem, and the method returns -1.
         value = null;
        }

        return tPos;
      }
      /// <summary>
      /// Unlike the five-argument overload, defaultItem comes before item here. The call passes
      /// them on in the right order.
      /// </summary>
      public static int GetParm(ref string text, string defaultItem, string item, out string value)
      { return GetParm(ref text, item, defaultItem, false, out value); }
      /// <summary>
      /// A missing item leaves value as the empty default. Null text or item still gives null.
      /// </summary>
      public static int GetParm(ref string text, string item, out string value)
      { return GetParm(ref text, item, "", false, out value); }

    }
}
