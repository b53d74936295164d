/*
 * Flattens an exception and its whole InnerException chain into one text block, with each level's
 * message followed by its stack trace.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;

namespace MultipleImageUploader
{
    public static class Helper
    {
        public static string ConvertToString(Exception exception)
        {
            string separator = "";
            var builder = new System.Text.StringBuilder();
            while(null != exception)
            {
                builder.Append(separator);
                builder.AppendLine(exception.Message);
                builder.AppendLine(exception.StackTrace);
                // Only the first level goes without a prefix; every later level starts with
                // "Inner: ". A null exception gives an empty string.
                separator = "Inner: ";
                exception = exception.InnerException;
            }
            return builder.ToString();
        }
    }
}
