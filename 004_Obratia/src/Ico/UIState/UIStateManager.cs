/*
 * Process-wide registry of UI state objects, reached through the static Instance. States are
 * loaded and saved in the order they were added. LoadAll first reloads the settings store so every
 * state reads the persisted values. SaveAll lets every state write into the settings and then
 * persists them once.
 */
using System;
using System.Collections.Generic;
using Obratia.Ico.Properties;

namespace Obratia.Ico.UIState
{
    public class UIStateManager
    {
        public static UIStateManager Instance
        {
            get
            {
                return instance;
            }
        }

        public bool AddUIState(IUIState state)
        {
            bool added = false;
            // Null and already registered states are rejected and reported with false, so a state
            // is never loaded or saved twice in one pass.
            if(null != state && false == uiStates.Contains(state))
            {
                uiStates.Add(state);
                added = true;
            }
            return added;
        }

        public bool RemoveUIState(IUIState state)
        {
            bool removed = false;
            if (null != state && uiStates.Contains(state))
            {
                uiStates.Remove(state);
                removed = true;
            }
            return removed;
        }

        public void LoadAll()
        {
            // Reload discards any unsaved in-memory setting changes, so states see what was last
            // saved.
            Obratia.Ico.Properties.Settings.Default.Reload();
            foreach (IUIState state in uiStates)
            {
                state.Load();
            }
        }

        public void SaveAll()
        {
            foreach(IUIState state in uiStates)
            {
                state.Save();
            }
            // Persisted only after every state has written its values, so one Save covers all of
            // them.
            Obratia.Ico.Properties.Settings.Default.Save();
        }


        /// <summary>
        /// Private constructor: the single instance is the static field below.
        /// </summary>
        private UIStateManager(){}

        private readonly List<IUIState> uiStates = new List<IUIState>();
        private static UIStateManager instance = new UIStateManager();
    }
}
