/*
 * Collects trace messages and error texts in two static in-memory lists, which callers read back
 * or test for any errors.
 */
using System;
using System.Collections.Generic;

namespace ChristTree
{
    public sealed class XTrace
    {
        public static void traceCode(String message)
        {
            normalTrace.Add(message);
           
        }
        public static void traceError(Exception e)
        {
            // The message and the stack trace are stored as one entry, separated by a newline.
            errorTrace.Add(e.Message+"\n"+e.StackTrace);

        }
        public static void traceError(String message)
        {
            errorTrace.Add(message);
        }

        private static List<String> normalTrace = new List<String>();
        private static List<String> errorTrace = new List<String>();

        public static List<String> getMessages()
        {
            // Returns the live list itself, so later traces show up in it and changes made by the
            // caller alter the store.
            return normalTrace;
        }

        public static List<String> getErrors()
        {
            return errorTrace;
        }

        public static bool hasErrors()
        {
            if (errorTrace.Count > 0)
                return true;
            return false;
        }
    }
}
