/*
 * Shows an Option's items as vertically stacked radio buttons on a Canvas and writes the checked
 * item's value back to the option. Initialize rebuilds the buttons from option.OptionItems and
 * records each button's value in radioButtonDictionary. Reset first unhooks and removes the
 * previous set. Configuration events rebuild the buttons, and state events reapply IsEnabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Obratia.Outrun.Ico.ConfigurationLibrary;

namespace Obratia.Ico.Inspector.Controls
{
  public class ConfigurationRadioButtonGroup : Canvas, ControlInterface
  {
    private Option option;
    private OptionControl optionControl;

    public ConfigurationRadioButtonGroup()
    {

    }

    /// <summary>
    /// Each button is placed at the running top, which grows by its measured height plus 2. With
    /// two 16-high buttons, they sit at 1 and 19, and the canvas ends up 37 high. Measure is needed
    /// because DesiredSize is empty before layout. All buttons share this canvas as parent, so WPF
    /// lets only one of them be checked.
    /// </summary>
    private void Initialize()
    {
      this.Reset();
      double top = 1;
      RadioButton radioButton;
      foreach (OptionItem item in option.OptionItems)
      {        
        radioButton = new RadioButton();
        Children.Add(radioButton);
        radioButtonDictionary.Add(radioButton, item.Value.Value);
        Canvas.SetTop(radioButton, top); 
        radioButton.Content = item.Title;
        radioButton.Checked += radioButton_CheckedChanged;
        radioButton.Unchecked += radioButton_CheckedChanged;
        radioButton.Measure(new Size(Double.MaxValue, Double.MaxValue));
        top += radioButton.DesiredSize.Height + 2;
        this.Height = top;
      }
      this.UpdateState();
    }

    /// <summary>
    /// Unchecked events fail the IsChecked test, so only the newly checked button writes, and only
    /// when its value differs from the option's current one.
    /// </summary>
    private void radioButton_CheckedChanged(object sender, RoutedEventArgs e)
    {
      RadioButton radioButton = sender as RadioButton;
      if (radioButton.IsChecked.Value && !radioButtonDictionary[radioButton].Equals(option.Value.Value))
      {
        option.SetValue(radioButtonDictionary[radioButton]);
      }
    }

    /// <summary>
    /// Detaching the handlers keeps removed buttons from writing to the option. Only buttons listed
    /// in the dictionary are removed.
    /// </summary>
    private void Reset()
    {
      foreach (RadioButton radioButton in this.radioButtonDictionary.Keys)
      {
        radioButton.Checked -= radioButton_CheckedChanged;
        radioButton.Unchecked -= radioButton_CheckedChanged;
        this.Children.Remove(radioButton);
      }
      this.radioButtonDictionary.Clear();
    }
    
    private void UpdateState()
    {
      IsEnabled = option.Enabled;
      this.UpdateControlValue();
    }

    #region ControlInterface Members
    public void AttachOption(Option option, OptionControl optionControl)
    {
      this.option = option;
      this.optionControl = optionControl;

      this.Initialize();

      option.OptionOptionValueChanged += new OptionChanged(option_OptionOptionValueChanged);
      option.OptionStateChanged += new OptionChanged(option_OptionStateChanged);
      option.OptionConfigurationChanged += new OptionChanged(option_OptionConfigurationChanged);
    }

    /// <summary>
    /// The generated buttons are cleared before the option events are unhooked.
    /// </summary>
    public void DetachOption()
    {
      this.Reset();
      option.OptionOptionValueChanged -= new OptionChanged(option_OptionOptionValueChanged);
      option.OptionStateChanged -= new OptionChanged(option_OptionStateChanged);
      option.OptionConfigurationChanged -= new OptionChanged(option_OptionConfigurationChanged);
    }

    private void option_OptionConfigurationChanged(object sender, ConfigurationEventArgs e)
    {
      this.Initialize();
    }

    private void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
    {
      this.UpdateState();
    }

    private void option_OptionOptionValueChanged(object sender, ConfigurationEventArgs e)
    {
      this.UpdateControlValue();
    }

    public void UpdateControlValue()
    {
    }
    #endregion //ControlInterface Methods

    /// <summary>
    /// Maps each generated button to the item value it stands for. Initialize fills it and Reset
    /// empties it.
    /// </summary>
    private Dictionary<RadioButton, object> radioButtonDictionary = new Dictionary<RadioButton, object>();
  }
}
