/*
 * Holds a token's definition text as a dependency property and hands the token to its
 * ConfigurationTokenList whenever that text changes. The list must be set before TokenDefinition
 * changes, because the change callback dereferences it.
 */
using System.Windows;

namespace Obratia.Ico.Inspector.Controls
{
    public class TokenListToken : DependencyObject
    {
        protected ConfigurationTokenList configurationTokenList;

        /// <summary>
        /// Defaults to an empty string, so setting an empty definition raises no change callback.
        /// </summary>
        public static readonly DependencyProperty TokenDefinitionProperty = DependencyProperty.Register(
            "TokenDefinition", typeof(string), typeof(TokenListToken),
            new UIPropertyMetadata("", TokenTextChanged )
            );

        public ConfigurationTokenList ConfigurationTokenList
        {
            get { return configurationTokenList; }
            set { configurationTokenList = value; }
        }

        public string TokenDefinition
        {
            get
            {
                return (string)GetValue(TokenDefinitionProperty);
            }
            set { SetValue(TokenDefinitionProperty, value); }
        }

        static void TokenTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TokenListToken).configurationTokenList.ProcessText(d as TokenListToken);
        }


        public string Description { get; set; }
    }
}
