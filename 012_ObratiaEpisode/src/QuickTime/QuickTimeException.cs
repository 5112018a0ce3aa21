/*
 * Turns a failed QuickTime call into an exception whose message adds the result's kind and numeric
 * code to the caller's text, with one constructor for each of the three result types.
 */
using System;

namespace Obratia.Episode.QuickTime
{
    /// <summary>
    /// A failed QuickTime call; the message carries the numeric result code.
    /// </summary>
    public class QuickTimeException : Exception
    {
        /// <summary>
        /// For example, "open failed" with an OSErr whose number is -50 gives "open failed (OSErr
        /// -50)".
        /// </summary>
        public QuickTimeException(string message, OSErr error)
            : base(string.Format("{0} (OSErr {1})", message, (int)error))
        {
        }

        public QuickTimeException(string message, ComponentResult result)
            : base(string.Format("{0} (ComponentResult {1})", message, (int)result))
        {
        }

        public QuickTimeException(string message, OSStatus status)
            : base(string.Format("{0} (OSStatus {1})", message, (int)status))
        {
        }
    }
}
