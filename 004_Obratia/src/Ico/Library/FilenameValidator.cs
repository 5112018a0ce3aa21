/*
 * Checks a filename, with its dot-suffixed parts removed, for emptiness, forbidden characters and
 * a 260-character limit. Validate runs all three checks on the same stripped name and returns
 * false if any fails, setting a matching public flag for each failure, so one call can set several
 * flags.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Obratia.Ico.Library
{
    public class FilenameValidator
    {
        /// <summary>
        /// CharsNotAllowed can replace this array, and HasIllegalChars reads whichever array is
        /// current.
        /// </summary>
        private char[] charsNotAllowed = { '/', '\\', '*', ':', '?', '"', '<', '>', '|' };

        public bool IsNullOrEmpty { get; private set; }
        public bool IsPastMaxLength { get; private set; }
        public char[] CharsNotAllowed
        {
            get { return charsNotAllowed; }
            set { charsNotAllowed = value; }
        }
        public uint MaxLength { get { return 260; } }
        public bool HasInvalidChars { get; private set; }

        public bool Validate(string filename)
        {
            var validates = true;

            //strip out the extension. 
            filename = Regex.Replace(filename ?? string.Empty, @"\.{1}\w+", string.Empty);

            if (IsInsufficientLength(filename))
            {
                IsNullOrEmpty = true;
                validates = false;
            }

            if (HasIllegalChars(filename))
            {
                HasInvalidChars = true;
                validates = false;
            }

            if (PastMaxLength(filename))
            {
                IsPastMaxLength = true;
                validates = false;
            }

            return validates;
        }

        private bool IsInsufficientLength(string filename)
        { 
               return string.IsNullOrEmpty(filename);
        }

        private bool HasIllegalChars(string filename)
        {
            var hasIllegalChars = false;

            foreach (var c in charsNotAllowed)
            {
                if (filename.Contains(c))
                {
                    hasIllegalChars = true;
                    break;
                }
            }

            return hasIllegalChars;
        }

        private bool PastMaxLength(string filename)
        {
            // The length is measured after stripping, so the removed suffix does not count toward
            // the 260 limit.
            return filename.Length > MaxLength;
        }
    }
}
