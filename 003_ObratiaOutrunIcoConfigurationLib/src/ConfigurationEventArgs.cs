/*
 * Event data for option value and state changes, carrying whether the change counts as directly
 * set and the value held before it.
 */
using System;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    public class ConfigurationEventArgs : EventArgs
    {

        #region Variables
        private Boolean isUserSet;
        private Object oldValue;
        #endregion

        #region Constructor
        public ConfigurationEventArgs(Boolean _isUserSet)
        {
            IsDirectlySet = _isUserSet;
        }
        public ConfigurationEventArgs(Boolean _isUserSet, Object _oldValue)
        {
            IsDirectlySet = _isUserSet;
            oldValue = _oldValue;
        }

        /// <summary>
        /// Without arguments the change counts as not directly set and OldValue stays null.
        /// ConfigurationManager records undo steps only for changes whose IsDirectlySet is true.
        /// </summary>
        public ConfigurationEventArgs()
        {
            IsDirectlySet = false;
        }

        #endregion

        #region Properties
        public Object OldValue
        {
            get { return oldValue; }
            set { oldValue = value; }
        }

        public Boolean IsDirectlySet
        {
            get { return isUserSet; }
            set { isUserSet = value; }
        }
        #endregion
    }
}
