/*
 * Binds an Option's URL value to a text box with a Browse button, laid out in a two-column Grid.
 * AttachOption builds the controls, fills them from the option, and then subscribes to text and
 * option events. Text typed in the box reaches the option through a binding on the Text property.
 * The button opens a UrlPicker and writes the picked URL directly. Both paths refuse a URL whose
 * lowercased form starts with the optional rejectsSchemas control parameter and show a message box
 * instead. The shared urlModel carries the URL between the box and the option.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Outrun.Utilities.Localization;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.Inspector.Controls
{
  public class ConfigurationFileChooser : Grid, ControlInterface
  {
    private Option option;
    private OptionControl optionControl;
    private TextBox textBox;
    private Button openDialogButton;

    /// <summary>
    /// Runs the same refresh as UpdateState, so a configuration change only reapplies the enabled
    /// state and the value.
    /// </summary>
    private void Initialize()
    {      
      UpdateState();
    }

    /// <summary>
    /// Copying option.Enabled onto the whole grid disables the box and the button together, and the
    /// text is then reloaded from the option.
    /// </summary>
    private void UpdateState()
    {
      IsEnabled = option.Enabled;
      UpdateControlValue();
    }

    #region Client API
    /// <summary>
    /// Removes the three handlers hooked at the end of AttachOption, so the option's events stop
    /// referencing this control.
    /// </summary>
    public void DetachOption()
    {
      option.OptionStateChanged -= option_OptionStateChanged;
      option.OptionConfigurationChanged -= option_OptionConfigurationChanged;
      textBox.TextChanged -= textBox_TextChanged;
    }
    #endregion //API


    /// <summary>
    /// Shared between box and option: textBox_TextChanged writes UrlPwd from the box,
    /// UpdateControlValue writes Url from the option, and a picker result replaces the whole
    /// object.
    /// </summary>
    private UrlModel urlModel = new UrlModel();

    /// <summary>
    /// Binding source for textBox.Text, and the getter simply reads the box back.
    /// </summary>
    public String Text
    {
      get
      {
        return textBox.Text;
      }
      set
      {
        if (optionControl.ControlParameterDictionary.ContainsKey("rejectsSchemas") && textBox.Text.ToLower().StartsWith(optionControl.ControlParameterDictionary["rejectsSchemas"]))
        {
          string messageText = Localizer.GetText("IMSG_T.R.UP_DEST_DIR_URL_ID");
          if (optionControl.ControlParameterDictionary.ContainsKey("rejectsSchemasMessageId"))
          {
            messageText = Localizer.GetText(optionControl.ControlParameterDictionary["rejectsSchemasMessageId"]);
          }
          System.Windows.MessageBox.Show(messageText,
          TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("WorkflowEditorDeploymentWiretapErrorCaption"),
                MessageBoxButton.OK,
                MessageBoxImage.Hand);
          // Puts the box and urlModel back to the option's stored value before throwing.
          textBox.Text = option.Value.StringValue;
          urlModel.UrlPwd = option.Value.StringValue;
          // The binding's ExceptionValidationRule turns this exception into a validation error
          // shown on the text box.
          throw new ApplicationException(Localizer.GetText("IMSG_T.R.UP_DEST_DIR_URL_ID"));
        }
        option.SetValue(urlModel.Url);
        
      }
    }

    #region ControlInterface Members
    public void AttachOption(Option option, OptionControl optionControl)
    {
      this.option = option;
      this.optionControl = optionControl;

      // Column 0 stretches for the text box, and column 1 sizes to the Browse button.
      this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
      this.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

      textBox = new TextBox();
     
      openDialogButton = new Button();
      openDialogButton.Margin = new System.Windows.Thickness(2,0,0,0);
      Grid.SetColumn(this.openDialogButton, 1);
      openDialogButton.Content = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("Button.Browse");
      openDialogButton.ToolTip = TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("ToolTip.BrowseButton");
      openDialogButton.Padding = new System.Windows.Thickness(3,0,3,0);

      openDialogButton.Height = 20;
      openDialogButton.Click += openDialogButton_Click;

      textBox.IsEnabledChanged += textBox_IsEnabledChanged;

      // TextBox.Text binds two-way by default and updates its source on lost focus, so the Text
      // setter runs when the box loses focus.
      var binding = new System.Windows.Data.Binding();
      binding.Source = this;
      binding.Path = new PropertyPath("Text");
      binding.ValidationRules.Add(new System.Windows.Controls.ExceptionValidationRule());
      textBox.SetBinding(TextBox.TextProperty, binding);
      

      // Fixed height of the button's 20 plus 2, giving 22.
      Height = (openDialogButton.Height + 2);

      this.Children.Add(textBox);

      this.Children.Add(openDialogButton);
      // The box is filled before TextChanged is hooked, so this first fill does not write back
      // into urlModel.
      Initialize();
      textBox.TextChanged += textBox_TextChanged;
      option.OptionStateChanged += option_OptionStateChanged;
      option.OptionConfigurationChanged += option_OptionConfigurationChanged;
    }

    /// <summary>
    /// The text is cleared only when clearOnDisable parses as true (Boolean.Parse throws on
    /// anything but true or false) and the box has just been disabled. newEnabledValue is the
    /// negated new IsEnabled, so true means disabled.
    /// </summary>
    void textBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (optionControl.ControlParameterDictionary.ContainsKey("clearOnDisable"))
      {
        bool clearValue = Boolean.Parse(optionControl.ControlParameterDictionary["clearOnDisable"]);
        bool newEnabledValue = !(Boolean)e.NewValue;
        if (clearValue == true)
        {
          if (newEnabledValue == true)
          {
            textBox.Text = "";
          }
        }
      }
    }

    /// <summary>
    /// Keeps urlModel.UrlPwd equal to the visible text, including text set from code.
    /// </summary>
    void textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      urlModel.UrlPwd = textBox.Text;
    }

    /// <summary>
    /// The picker defaults to files. An allows value of "public.folder" switches it to folders,
    /// "public.file" or an empty value keeps the default, and any other value is only logged.
    /// </summary>
    void openDialogButton_Click(object sender, EventArgs e)
    {      
      Obratia.Ico.FileBrowsing.UrlPicker urlPicker = new Obratia.Ico.FileBrowsing.UrlPicker();
      
      urlPicker.ShowFiles = true;
      urlPicker.PickerPickType = FileBrowsing.UrlPickerControl.PickType.Files;
      if (optionControl.ControlParameterDictionary.ContainsKey("allows"))
      {
        string value = optionControl.ControlParameterDictionary["allows"];
        if (value != String.Empty)
        {
          switch (value)
          {
            case "public.file":
              break;
            case "public.folder":
              urlPicker.PickerPickType = FileBrowsing.UrlPickerControl.PickType.Folders;
              urlPicker.ShowFiles = false;
              break;
            default:
              Logger.Log(Logger.LogLevel.Warning, this, "Control parameter " + value + " for UrlPicker control is not supported.");
              break;
          }
        }
      }
      urlPicker.urlPickerControl.UrlWizardVisible = false;
      urlPicker.ShowDialog();
      // After OK, the same rejectsSchemas check applies, but a rejected pick just returns and
      // leaves the option, box and urlModel as they were.
      if (urlPicker.OkSelected)
      {
        if (optionControl.ControlParameterDictionary.ContainsKey("rejectsSchemas") && urlPicker.SelectedUrl.Url.ToLower().StartsWith(optionControl.ControlParameterDictionary["rejectsSchemas"]))
        {
          string messageText = Localizer.GetText("IMSG_T.R.UP_DEST_DIR_URL_ID");
          if (optionControl.ControlParameterDictionary.ContainsKey("rejectsSchemasMessageId"))
          {
            messageText = Localizer.GetText(optionControl.ControlParameterDictionary["rejectsSchemasMessageId"]);
          }
          System.Windows.MessageBox.Show(messageText,
          TranslationMarkupExtension.TranslationManager.Instance.GetStringResource("WorkflowEditorDeploymentWiretapErrorCaption"),
                MessageBoxButton.OK,
                MessageBoxImage.Hand);
          return;
        }
        // Setting the box text raises TextChanged, which writes UrlPwd into this newly adopted
        // object before the option receives its Url.
        urlModel = urlPicker.SelectedUrl;
        textBox.Text = urlModel.UrlPwd;
        option.SetValue(urlModel.Url);
      }
    }

    public void UpdateControlValue()
    {
      // A null option value loads as an empty URL, and the box then shows urlModel.UrlPwd.
      if(option.Value.Value != null)
        this.urlModel.Url = option.Value.StringValue;
      else
        this.urlModel.Url = "";
      textBox.Text = urlModel.UrlPwd;
    }

    private void option_OptionConfigurationChanged(object sender, ConfigurationEventArgs e)
    {
      Initialize();
    }

    private void option_OptionStateChanged(object sender, ConfigurationEventArgs e)
    {
      UpdateState();
    }
    #endregion //ControlInterface Methods

  }
}
