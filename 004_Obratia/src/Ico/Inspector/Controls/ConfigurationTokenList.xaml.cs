/*
 * Edits an option's value as a row of segments: free-text pieces that alternate with chips for
 * predefined $…$ placeholders. AttachOption must run first, since it stores the option that
 * UpdateControlValue reads and UpdateOption writes back. UpdateControlValue loads the option's
 * strings as a single free-text segment. ProcessText splits free text around a known placeholder,
 * and the key and selection handlers move between segments, merge them or insert chips. After each
 * change UpdateOption flattens the segments into the option's string list, while two flags stop
 * loads and internal edits from feeding back into that path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;


using Obratia.Outrun.Ico.ConfigurationLibrary;
using System.Collections.ObjectModel;

namespace Obratia.Ico.Inspector.Controls
{
    /// <summary>
    /// Interaction logic for ConfigurationTokenList.xaml
    /// </summary>
    public partial class ConfigurationTokenList : UserControl, ControlInterface
    {
        /// <summary>
        /// Set by AttachOption; UpdateOption writes nothing while it is null, but UpdateState and
        /// UpdateControlValue dereference it.
        /// </summary>
        private Option option;
        private OptionControl optionControl;
        /// <summary>
        /// Catalog of recognised placeholders, filled by the constructor. ProcessText searches it
        /// in list order, so order decides which placeholder is split out first.
        /// </summary>
        private List<TokenListToken> definedTokens = null;

        public List<TokenListToken> DefinedTokens
        {
            get { return definedTokens; }
            set { definedTokens = value; }
        }
        /// <summary>
        /// The segments shown to the user. The code here keeps free-text tokens at even indices and
        /// chips at odd ones, starting and ending with free text. MoveLeft, MoveRight and the
        /// delete methods step by two on the strength of that.
        /// </summary>
        private ObservableCollection<TokenListToken> tokenList = new ObservableCollection<TokenListToken>();
        public ObservableCollection<TokenListToken> TokenList
        {
            get { return tokenList; }
            set { tokenList = value; }
        }
        /// <summary>
        /// The segment being edited; the key and selection handlers navigate and insert relative to
        /// it.
        /// </summary>
        public static readonly DependencyProperty CurrentTokenProperty =
                DependencyProperty.Register("CurrentToken",
                typeof(TokenListToken),
                typeof(ConfigurationTokenList),new UIPropertyMetadata(null,CurrentTokenChanged));

        public TokenListToken CurrentToken
        {
            get
            {
                return (TokenListToken)GetValue(CurrentTokenProperty);
            }
            set
            {
                SetValue(CurrentTokenProperty, value);
            }
        }

        private static void CurrentTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// True while UpdateControlValue rebuilds TokenList, so UpdateOption does not write the
        /// half-built list back into the option.
        /// </summary>
        protected bool isUpdatingControlValue = false;
        /// <summary>
        /// Set around internal assignments of TokenDefinition so ProcessText leaves that text
        /// unsplit.
        /// </summary>
        protected bool suspendTextProcessing = false;
        public ConfigurationTokenList()
        {
            InitializeComponent();

            TranslationMarkupExtension.TranslationManager translationManager = TranslationMarkupExtension.TranslationManager.Instance;
            // Every entry points back to this control and takes its Description from the resource
            // key "EVars.Description." plus the placeholder name without the dollar signs.
            this.definedTokens = new List<TokenListToken>() { 
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$uuid$", Description = translationManager.GetStringResource("EVars.Description.uuid")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$uuid.uppercase$", Description = translationManager.GetStringResource("EVars.Description.uuid.uppercase") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$uuid.lowercase$", Description = translationManager.GetStringResource("EVars.Description.uuid.lowercase") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$source.name$", Description = translationManager.GetStringResource("EVars.Description.source.name") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$source.type$", Description = translationManager.GetStringResource("EVars.Description.source.type") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$source.filename$", Description = translationManager.GetStringResource("EVars.Description.source.filename") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$source.extension$", Description = translationManager.GetStringResource("EVars.Description.source.extension") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$source.file$", Description = translationManager.GetStringResource("EVars.Description.source.file") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$source.parent-dir-name$", Description = translationManager.GetStringResource("EVars.Description.source.parent-dir-name") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$source.grandparent-dir-name$", Description = translationManager.GetStringResource("EVars.Description.source.grandparent-dir-name") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$workflow.submission-name$", Description = translationManager.GetStringResource("EVars.Description.workflow.submission-name") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$workflow.submission-time$", Description = translationManager.GetStringResource("EVars.Description.workflow.submission-time") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$workflow.submission-client$", Description = translationManager.GetStringResource("EVars.Description.workflow.submission-client") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$workflow.submission-host$", Description = translationManager.GetStringResource("EVars.Description.workflow.submission-host")  }, 
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$workflow.template-id$", Description = translationManager.GetStringResource("EVars.Description.workflow.template-id") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$workflow.id$", Description = translationManager.GetStringResource("EVars.Description.workflow.id") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$workflow.name$", Description = translationManager.GetStringResource("EVars.Description.workflow.name") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$workflow.spawn-time$", Description = translationManager.GetStringResource("EVars.Description.workflow.spawn-time")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.name$", Description = translationManager.GetStringResource("EVars.Description.encoder.name") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.input-duration-s$", Description = translationManager.GetStringResource("EVars.Description.encoder.input-duration-s") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.input-duration-hms$", Description = translationManager.GetStringResource("EVars.Description.encoder.input-duration-hms") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.input-pixel-dimensions$", Description = translationManager.GetStringResource("EVars.Description.encoder.input-pixel-dimensions") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.input-samplerate$", Description = translationManager.GetStringResource("EVars.Description.encoder.input-samplerate") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.output-bitrate-kbps$", Description = translationManager.GetStringResource("EVars.Description.encoder.output-bitrate-kbps") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.output-bitrate-mbps$", Description = translationManager.GetStringResource("EVars.Description.encoder.output-bitrate-mbps")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.output-duration-s$", Description = translationManager.GetStringResource("EVars.Description.encoder.output-duration-s")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.output-duration-hms$", Description = translationManager.GetStringResource("EVars.Description.encoder.output-duration-hms")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.output-pixel-dimensions$", Description = translationManager.GetStringResource("EVars.Description.encoder.output-pixel-dimensions")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$encoder.output-samplerate$", Description = translationManager.GetStringResource("EVars.Description.encoder.output-samplerate")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$deployment.name$", Description = translationManager.GetStringResource("EVars.Description.deployment.name")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.time$", Description = translationManager.GetStringResource("EVars.Description.dynamic.time")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.hr-time$", Description = translationManager.GetStringResource("EVars.Description.dynamic.hr-time")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.year.YY$", Description = translationManager.GetStringResource("EVars.Description.dynamic.year.YY")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.year.YYYY$", Description = translationManager.GetStringResource("EVars.Description.dynamic.year.YYYY")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.month.name$", Description = translationManager.GetStringResource("EVars.Description.dynamic.month.name")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.month.short-name$", Description = translationManager.GetStringResource("EVars.Description.dynamic.month.short-name")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.month.MM$", Description = translationManager.GetStringResource("EVars.Description.dynamic.month.MM")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.day.name$", Description =  translationManager.GetStringResource("EVars.Description.dynamic.day.name")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.day.short-name$", Description = translationManager.GetStringResource("EVars.Description.dynamic.day.short-name")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.day.DD$", Description = translationManager.GetStringResource("EVars.Description.dynamic.day.DD") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.hours.HH$", Description = translationManager.GetStringResource("EVars.Description.dynamic.hours.HH") },
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.minutes.MM$", Description = translationManager.GetStringResource("EVars.Description.dynamic.minutes.MM")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.seconds.SS$", Description = translationManager.GetStringResource("EVars.Description.dynamic.seconds.SS")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.hostname$", Description = translationManager.GetStringResource("EVars.Description.dynamic.hostname")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.node-id$", Description = translationManager.GetStringResource("EVars.Description.dynamic.node-id")},
                new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = "$dynamic.platform$", Description = translationManager.GetStringResource("EVars.Description.dynamic.platform")},
            };
            // Lets bindings inside mainGrid resolve against this control's own properties, such as
            // TokenList and CurrentToken.
            this.mainGrid.DataContext = this;
        }

        /// <summary>
        /// Splits one free-text token around the first catalog placeholder its text contains, then
        /// pushes the whole list to the option. Chips and calls made while suspendTextProcessing is
        /// set are not split. It always returns null.
        /// </summary>
        public string ProcessText(TokenListToken tokenListToken)
        {
            if (tokenListToken is FreeTextToken && !suspendTextProcessing)
            {
                // The search runs in catalog order, not text order. For "a$workflow.id$b$uuid$c",
                // $uuid$ comes earlier in the catalog, so the split gives "a$workflow.id$b", a
                // $uuid$ chip and "c".
                TokenListToken[] definedTokenArray = DefinedTokens.ToArray();

                for (int j = 0; j < definedTokenArray.Length; j++)
                {
                    TokenListToken definedToken = definedTokenArray[j];
                    // Contains and IndexOf are ordinal, case-sensitive matches, and IndexOf finds
                    // the first occurrence. For "x$uuid$y$uuid$" the halves are "x" and "y$uuid$".
                    if (tokenListToken.TokenDefinition.Contains(definedToken.TokenDefinition))
                    {
                        // The flag blocks re-entry while the list is rearranged. The new tokens
                        // receive their text only after it is cleared.
                        suspendTextProcessing = true;
                        // Text before the match and text after it. Either half can be empty, for
                        // example "" and "" when the whole text is exactly "$uuid$".
                        string[] tokens = new string[] { tokenListToken.TokenDefinition.Substring(0, tokenListToken.TokenDefinition.IndexOf(definedToken.TokenDefinition)),
                                                         tokenListToken.TokenDefinition.Substring(tokenListToken.TokenDefinition.IndexOf(definedToken.TokenDefinition) + definedToken.TokenDefinition.Length) };

                        TokenListToken freeTextToken1 = new FreeTextToken(this);
                        string tokenString0 = tokens[0];
                        // Each insert goes at the current index of the original, which pushes the
                        // original right, giving first half, chip copy, second half, original. The
                        // chip is a new token rather than the catalog entry itself.
                        TokenList.Insert(TokenList.IndexOf(tokenListToken), freeTextToken1);
                        TokenList.Insert(TokenList.IndexOf(tokenListToken), new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = definedToken.TokenDefinition, Description = definedToken.Description });
                        TokenListToken freeTextToken2 = new FreeTextToken(this);
                        string tokenString1 = tokens[1];
                        TokenList.Insert(TokenList.IndexOf(tokenListToken), freeTextToken2);
                        // ContainerFromItem can return null when the list item is not generated
                        // yet. Only a container that exists now gets the one-shot focus handler.
                        ListBoxItem item = (ListBoxItem)this.tokenListBox.ItemContainerGenerator.ContainerFromItem(freeTextToken2);
                        if (item != null)
                            item.Loaded += new RoutedEventHandler(item_Loaded);
                        // Removing the original leaves text, chip, text in its place, which keeps
                        // the alternation.
                        TokenList.Remove(tokenListToken);
                        // If the user was typing in the split token, editing moves on to the
                        // trailing half.
                        if (this.CurrentToken == tokenListToken)
                            this.CurrentToken = freeTextToken2;
                        suspendTextProcessing = false;

                        // The halves are assigned only after suspendTextProcessing is cleared, so
                        // a later ProcessText call on either half is not skipped and can split out
                        // any further placeholder.
                        freeTextToken1.TokenDefinition = tokenString0;
                        freeTextToken2.TokenDefinition = tokenString1;

                        // Only one placeholder is split per call.
                        break;
                    }
                }
            }
            // Runs even when nothing was split, so every processed edit reaches the option.
            UpdateOption();
            return null;
        }

        /// <summary>
        /// Writes each token's TokenDefinition, chips and free text alike and including empty
        /// strings, in list order, as the option's value. For ["a", "$uuid$", ""] the option
        /// receives those three strings.
        /// </summary>
        private void UpdateOption()
        {
            if (option != null && !isUpdatingControlValue)
            {
                List<string> valueList = new List<string>();
                foreach (TokenListToken token in TokenList)
                {
                    valueList.Add(token.TokenDefinition);
                }

                // UpdateControlValue later concatenates this list back into one free-text token,
                // which ProcessText can split again.
                option.SetValue(valueList);
            }
        }

        /// <summary>
        /// One-shot handler that gives keyboard focus to the first TextBox inside a newly loaded
        /// list item.
        /// </summary>
        void item_Loaded(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)e.Source;
            TextBox textBox = FindVisualChild<TextBox>(item);
            Keyboard.Focus(textBox);
            // Unsubscribing stops the item from grabbing focus again when it is reloaded, for
            // example after scrolling.
            item.Loaded -= new RoutedEventHandler(item_Loaded);
        }

        /// <summary>
        /// Focuses the TextBox inside the given token's list item and returns it. It returns null
        /// when the template holds no TextBox.
        /// </summary>
        private TextBox SetTextBoxFocus(TokenListToken tokenToFocus)
        {
            ListBoxItem item = (ListBoxItem)this.tokenListBox.ItemContainerGenerator.ContainerFromItem(tokenToFocus);
            TextBox textBox = FindVisualChild<TextBox>(item);
            if(textBox != null)
            Keyboard.Focus(textBox);
            return textBox;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of the requested
        /// type, or null when none exists.
        /// </summary>
        private static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps CurrentToken in step with whichever segment's TextBox gets focus, whether by click
        /// or by Tab, using the ListBoxItem that HelperMethods.FindAnchestor returns.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ListBoxItem item = HelperMethods.FindAnchestor<ListBoxItem>(sender as TextBox);
            if (this.CurrentToken != (item.Content as TokenListToken))
                this.CurrentToken = item.Content as TokenListToken;
            // Focus can arrive while the TextBox is not yet logically focused, so it is requested
            // explicitly.
            if (!(sender as TextBox).IsFocused)
            {
                Keyboard.Focus(sender as TextBox);
            }
        }

        /// <summary>
        /// Moves to the previous free-text segment, two places back across a chip, and puts the
        /// caret at its end. For [T0, C1, T2] with T2 current, T0 becomes current.
        /// </summary>
        public void MoveLeft()
        {
            if (TokenList.IndexOf(CurrentToken) > 0)
            {
                this.CurrentToken = TokenList[TokenList.IndexOf(CurrentToken) - 2];
                TextBox tb = SetTextBoxFocus(CurrentToken);
                tb.CaretIndex = tb.Text.Length;
            }
        }

        /// <summary>
        /// Moves to the next free-text segment, two places ahead, unless the current one is last.
        /// </summary>
        public void MoveRight()
        {
            if (TokenList.IndexOf(CurrentToken) != TokenList.Count - 1)
            {
                this.CurrentToken = TokenList[TokenList.IndexOf(CurrentToken) + 2];
                SetTextBoxFocus(CurrentToken);
            }
        }

        /// <summary>
        /// Merges the next free-text segment into the current one and drops the chip between them.
        /// For ["ab", $x$, "cd"] with "ab" current, the result is ["abcd"] with the caret at 2,
        /// where the two texts join.
        /// </summary>
        private void DeleteRight()
        {
            if (TokenList.IndexOf(CurrentToken) != TokenList.Count - 1)
            {
                // The caret position is taken before the merge, so it marks the join.
                int caretIndex = CurrentToken.TokenDefinition.Length;
                string neededText = CurrentToken.TokenDefinition;
                string text = TokenList[TokenList.IndexOf(CurrentToken) + 2].TokenDefinition;
                // The flag keeps ProcessText from splitting the merged text while it is assigned.
                suspendTextProcessing = true;
                CurrentToken.TokenDefinition = neededText + text;
                suspendTextProcessing = false;
                // Removes index+1 twice: first the chip, then the following text, which has
                // shifted into that slot.
                TokenList.Remove(TokenList[TokenList.IndexOf(CurrentToken) + 1]);
                TokenList.Remove(TokenList[TokenList.IndexOf(CurrentToken) + 1]);
                UpdateOption();
                TextBox tb=SetTextBoxFocus(CurrentToken);
                tb.CaretIndex = caretIndex;
            }
        }

        /// <summary>
        /// Merges the previous free-text segment into the current one. For ["ab", $x$, "cd"] with
        /// "cd" current, the result is ["abcd"].
        /// </summary>
        private void DeleteLeft()
        {
            if (TokenList.IndexOf(CurrentToken) > 0)
            {
                string neededText = CurrentToken.TokenDefinition;
                string text = TokenList[TokenList.IndexOf(CurrentToken) - 2].TokenDefinition;
                suspendTextProcessing = true;
                CurrentToken.TokenDefinition = text + neededText;

                // Taken after the merge, so the caret lands at the end of the merged text: 4 in
                // the example.
                int caretIndex = CurrentToken.TokenDefinition.Length;
                suspendTextProcessing = false;
                // Removes index-1 twice: the chip first, then the earlier text, which the current
                // token's shifted index now points to.
                TokenList.Remove(TokenList[TokenList.IndexOf(CurrentToken) - 1]);
                TokenList.Remove(TokenList[TokenList.IndexOf(CurrentToken) - 1]);
                UpdateOption();
                TextBox tb= SetTextBoxFocus(CurrentToken);
                tb.CaretIndex = caretIndex;
            }
        }

        /// <summary>
        /// Arrow, Backspace and Delete keys at the edge of a segment's text go across segments
        /// instead of staying inside one TextBox. Everywhere else they keep their normal TextBox
        /// behaviour.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Each case is handled only when the caret is already at the boundary in that
            // direction, so ordinary caret movement and deletion still work within the text.
            if (e.Key == Key.Left && tb.CaretIndex == 0)
            {
                MoveLeft();
                e.Handled = true;
            }
            if (e.Key == Key.Right && tb.CaretIndex == tb.Text.Length)
            {
                MoveRight();
                e.Handled = true;
            }
            // Backspace at the start merges with the previous segment and removes the chip in
            // between, so a chip is deleted as a whole.
            if (e.Key == Key.Back && tb.CaretIndex == 0)
            {
                DeleteLeft();
                e.Handled = true;
            }
            if (e.Key == Key.Delete && tb.CaretIndex == tb.Text.Length)
            {
                DeleteRight();
                Console.WriteLine("rig");
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Entry point before any other use: stores the option, sets the standard option height,
        /// and loads the value through Initialize and UpdateState.
        /// </summary>
        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;
            this.optionControl = optionControl;

            Height = LookAndFeel.optionTextBoxHeight;

            this.Initialize();
        }

        void Initialize()
        {
            UpdateState();
        }

        /// <summary>
        /// Copies the option's Enabled state onto the control and reloads the displayed value.
        /// </summary>
        void UpdateState()
        {
            this.IsEnabled = this.option.Enabled;

            UpdateControlValue();
        }

        public void DetachOption()
        {
            // Nothing to do.
        }

        /// <summary>
        /// Rebuilds the segments from the option as one free-text token holding all stored strings
        /// joined with no separator. For ["a", "$uuid$", "b"] that gives "a$uuid$b".
        /// </summary>
        public void UpdateControlValue()
        {
            // Holds UpdateOption off during the rebuild, so clearing TokenList and loading the
            // text do not overwrite the option's value.
            isUpdatingControlValue = true;
            TokenList.Clear();
            // The list always restarts with one free-text token, so even an empty value leaves a
            // segment to type in.
            TokenList.Add(new FreeTextToken(this) { TokenDefinition = "" });
            if (option.Value.Value != null)
            {
                string text="";
                foreach (string s in option.Value.StringValueList)
                {
                    text += s;
                }
                // Assigning this text goes through FreeTextToken, so any placeholders in it can
                // come back as chips through ProcessText.
                TokenList[0].TokenDefinition = text;
            }
            // Cleared only at the end, so the option is not written back during the load.
            isUpdatingControlValue = false;
        }

        /// <summary>
        /// Inserts the picked catalog entry as a chip after the current free-text segment, then
        /// puts a new empty free-text segment after it and focuses that segment.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection at the end raises this event again with no added items, which
            // this check ignores.
            if (e.AddedItems.Count > 0)
            {
                openFolderViewPopup.IsChecked = false;
                // With no segment chosen yet, the chip goes after the last segment.
                if (this.CurrentToken == null)
                    this.CurrentToken = TokenList.Last();
                // If a chip is current, the free text that follows it is used instead, so the
                // insert always lands after a free-text token and the alternation holds.
                if (this.CurrentToken as FreeTextToken == null)
                {
                    this.CurrentToken = TokenList[TokenList.IndexOf(this.CurrentToken) + 1];
                }
                FreeTextToken newToken = null;
                // The new free-text token is inserted first and the chip then at the same
                // position, giving current, chip, new free text. The chip goes after the whole
                // current text, not at the caret. As in the text parsing, the chip is a new token
                // rather than the picked entry, so the same entry can be picked again.
                TokenListToken picked = e.AddedItems[0] as TokenListToken;
                TokenList.Insert(TokenList.IndexOf(this.CurrentToken) + 1, newToken = new FreeTextToken(this));
                TokenList.Insert(TokenList.IndexOf(this.CurrentToken) + 1, new TokenListToken() { ConfigurationTokenList = this, TokenDefinition = picked.TokenDefinition, Description = picked.Description });
                // As in ProcessText, the new free-text segment is focused once its item loads,
                // when a container already exists for it.
                ListBoxItem item = (ListBoxItem)this.tokenListBox.ItemContainerGenerator.ContainerFromItem(newToken);
                if (item != null)
                    item.Loaded += new RoutedEventHandler(item_Loaded);
                UpdateOption();
                (sender as ListBox).SelectedValue = null;
            }
        }

        /// <summary>
        /// Unchecks openFolderViewPopup when the list box loses focus.
        /// </summary>
        private void ListBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.openFolderViewPopup.IsChecked = false;
        }

        /// <summary>
        /// A mouse press in the token list makes the last free-text segment current and focuses it.
        /// </summary>
        private void tokenListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.CurrentToken = TokenList.Last();
            SetTextBoxFocus(CurrentToken);
        }

        /// <summary>
        /// Stops focus from moving to a ScrollViewer or to a free-text segment's ListBoxItem
        /// container. The event is marked handled and focus goes back to the previous element, so
        /// it stays in a TextBox.
        /// </summary>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus is ScrollViewer || (e.NewFocus is ListBoxItem && (e.NewFocus as ListBoxItem).Content is FreeTextToken))
            {
                e.Handled = true;
                Keyboard.Focus(e.OldFocus);
            }
        }
    }
}
