// Stands in for the outside masked text box control (vendor not named in the code, no registry
// serves it) that 004's Inspector/Controls/ConfigurationMaskDefaultTextBox derives from. Only what
// is used: a TextBox with a Mask, where '#' takes one digit and every other mask character is a
// literal that is filled in by itself. Text that does not fit the mask is refused as typed.
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obratia.Outrun.Ico
{
    public class MaskedTextBox : TextBox
    {
        private string mask;

        /// <summary>
        /// The input mask, for example "##:##:##.##". Null or empty takes any text.
        /// </summary>
        public string Mask
        {
            set { mask = value; }
        }

        /// <summary>
        /// Whether text fits the mask as far as it goes (a prefix of a full entry).
        /// </summary>
        private bool FitsMask(string text)
        {
            if (string.IsNullOrEmpty(mask))
            {
                return true;
            }
            if (text.Length > mask.Length)
            {
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                if (mask[i] == '#' ? !char.IsDigit(text[i]) : text[i] != mask[i])
                {
                    return false;
                }
            }
            return true;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!string.IsNullOrEmpty(mask))
            {
                string text = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text);
                // Literals of the mask are filled in ahead of a typed digit.
                StringBuilder filled = new StringBuilder(Text.Substring(0, SelectionStart));
                foreach (char c in e.Text)
                {
                    while (filled.Length < mask.Length && mask[filled.Length] != '#' && mask[filled.Length] != c)
                    {
                        filled.Append(mask[filled.Length]);
                    }
                    filled.Append(c);
                }
                string rest = text.Substring(SelectionStart + e.Text.Length);
                if (FitsMask(filled + rest))
                {
                    int caret = filled.Length;
                    Text = filled + rest;
                    SelectionStart = caret;
                }
                e.Handled = true;
                return;
            }
            base.OnPreviewTextInput(e);
        }
    }
}
