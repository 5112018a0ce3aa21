/*
 * View model for text-only inspector content, which raises a "Text" change notification only when
 * the assigned value differs.
 */
using System.Windows.Controls;

namespace Obratia.Ico.Inspector
{
    public class TextOnlyInspectorViewModel : InspectorViewModelBase
    {
        private string text;
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                // String != compares contents, so assigning an equal string, or null over null,
                // sends no notification.
                if (text != value)
                {
                    text = value;
                    SendPropertyChanged("Text");
                }
            }
        }
    }
}
