using System;
using System.Collections.Generic;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// How one option is shown: the kind of control, its layout and its named parameters.
    /// </summary>
    public class OptionControl
    {
        /// <summary>
        /// Named as the gui XML control types, which are parsed into this enum by name.
        /// </summary>
        public enum ControlType
        {
            TextBox, String, TrackBar, ComboBox, Button, FileChooser, StringList, FileFilter, CheckBox,
            RadioButtonGroup, SettingsEditor, TokenList, Mapper, MapperNew, TimeCode, PasswordBox, MaskedDefaultTextBox
        }

        public enum ControlOrientationTypes { horizontal, vertical, Horizontal = horizontal }

        public enum TitleAlignTypes { left, right, center }

        public enum TitlePositionTypes { left, right, top, bottom }

        private ControlType type;
        private ControlOrientationTypes controlOrientation = ControlOrientationTypes.horizontal;
        private TitleAlignTypes titleAlign = TitleAlignTypes.left;
        private TitlePositionTypes titlePosition = TitlePositionTypes.left;
        private int widthInChars;
        private int heightInChars;
        private bool newLine = true;
        private Dictionary<String, String> controlParameterDictionary = new Dictionary<String, String>();

        public OptionControl(Option _option)
        {
        }

        public ControlType Type
        {
            get { return type; }
            set { type = value; }
        }

        public ControlOrientationTypes ControlOrientation
        {
            get { return controlOrientation; }
            set { controlOrientation = value; }
        }

        public TitleAlignTypes TitleAlign
        {
            get { return titleAlign; }
            set { titleAlign = value; }
        }

        public TitlePositionTypes TitlePosition
        {
            get { return titlePosition; }
            set { titlePosition = value; }
        }

        /// <summary>
        /// Zero means the control takes its default width.
        /// </summary>
        public int WidthInChars
        {
            get { return widthInChars; }
            set { widthInChars = value; }
        }

        public int HeightInChars
        {
            get { return heightInChars; }
            set { heightInChars = value; }
        }

        /// <summary>
        /// True ends the row after this control.
        /// </summary>
        public bool NewLine
        {
            get { return newLine; }
            set { newLine = value; }
        }

        public Dictionary<String, String> ControlParameterDictionary
        {
            get { return controlParameterDictionary; }
        }

        /// <summary>
        /// The named control parameter, or null when the gui XML gives none.
        /// </summary>
        public String GetParameter(String name)
        {
            String value;
            if (controlParameterDictionary.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }
    }
}
