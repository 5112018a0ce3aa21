/*
 * Abstract base that ties UI state to one non-null WPF element, logging and throwing on null, with
 * Load and Save as empty hooks for subclasses.
 */
using System;
using System.Windows;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Ico.UIState
{
  public abstract class UIState<T> : IUIState where T:DependencyObject
  {
    private T element;

    public UIState(T element)
    {
      if(element == null)
      {
        Logger.LogWithStackTrace(Logger.LogLevel.Error, this, "Null Argument Detected (element): ");
        throw new ArgumentNullException("element");
      }
      Element = element;
    }

    protected T Element 
    { 
      get { return element; } 
      // The private setter fixes the element once the constructor has run.
      private set { element = value; }
    }

    #region IUIState Members

    public virtual void Load()
    {
    }

    public virtual void Save()
    {
    }

    #endregion
  }
}
