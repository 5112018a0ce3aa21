/*
 * Builds the WPF controls for a configuration's options inside a Grid and is used through a single
 * shared instance. SetActiveConfiguration picks the order of the root option groups and hands each
 * one to LayoutOptionGroup. LayoutOptionGroup adds rows to the panel for the group's title, its
 * options and then its child groups, recursing down the tree. Options are placed side by side in a
 * row grid until a control marks the end of a line. Every row is appended through
 * AddToRowWithContent, so the layout order matches the order of the calls.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Obratia.Ico.Inspector.Controls;
using Obratia.Outrun.Ico.ConfigurationLibrary;
using Obratia.Outrun.Utilities.Logging;
using Obratia.Ico.CustomControls;


namespace Obratia.Ico.Inspector
{
	public sealed class LayoutManager 
	{
		/// <summary>
		/// Created eagerly, and the private constructor stops any other instance from being made.
		/// </summary>
		private static readonly LayoutManager instance = new LayoutManager();
		
		private LayoutManager() { }

		public static LayoutManager Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// Clears only the children and leaves the row definitions, which is why the options panel
		/// calls ResetOptionsPanel first.
		/// </summary>
		public void SetActiveConfiguration(Configuration configuration, Grid configurationOptionsPanel)
		{
			try
			{
				configurationOptionsPanel.Children.Clear();
				double positionY = 5;
				
				// With no root groups, every option is wrapped in a temporary group so that it is
				// still shown.
				if(configuration.RootOptionGroupDictionary.Count==0)
				{
					OptionGroup optionGroup = new OptionGroup();
					foreach (Option option in configuration.Options.Values)
					{
						optionGroup.Options.Add(option);
					}	
					positionY = LayoutOptionGroup(optionGroup, 1, positionY, configurationOptionsPanel);
				}
				else
				{
					// The default group is laid out first so that it sits at the top, and the loop
					// below skips it so it is not added twice.
					if (configuration.RootOptionGroupDictionary.ContainsKey( OutrunGuiConfigurationFactory.Instance.DefaultGroupId))
					{
						positionY = LayoutOptionGroup(configuration.RootOptionGroupDictionary[OutrunGuiConfigurationFactory.Instance.DefaultGroupId], 1, positionY, configurationOptionsPanel);					
					}
					else
					{
						Logger.Log(Logger.LogLevel.Warning, "LayoutManager::SetActiveConfiguration could not find a deafult option group, a default group should always be present");
					}

					foreach (OptionGroup optionGroup in configuration.RootOptionGroupDictionary.Values)
					{
						if(optionGroup.Id != OutrunGuiConfigurationFactory.Instance.DefaultGroupId)
							positionY = LayoutOptionGroup(optionGroup, 1, positionY, configurationOptionsPanel);
					}
				}
			}
			catch (Exception e)
			{
				// Any failure ends here, including an unmapped control type thrown by
				// LayoutOptionGroup, and rows added before the failure stay in the panel. The
				// error window is posted to the main dispatcher with BeginInvoke, so it opens
				// later and this method returns without waiting for it.
				Logger.Log(Obratia.Outrun.Utilities.Logging.Logger.LogLevel.Error, this, "Failed to activate configuration: " + e);
				MainApplicationWindowViewModel.Instance.MainThreadDispatcher.
					BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
								new System.Threading.ThreadStart(() =>
									{
										ErrorWindow errorWindow = new ErrorWindow();
										errorWindow.ErrorText = "An error has occurred.";
										errorWindow.ErrorDetails = e.ToString();
										errorWindow.ShowDialog();
									}
								)
					);
			}
		}

		/// <summary>
		/// Row definitions have to be cleared as well, because AddToRowWithContent always appends
		/// new rows after the existing ones.
		/// </summary>
		public void ResetOptionsPanel(Grid configurationOptionsPanel)
		{
			configurationOptionsPanel.Children.Clear();
			configurationOptionsPanel.RowDefinitions.Clear();
		}

		/// <summary>
		/// Appends a row, puts the content in that new last row and measures it with no size limit.
		/// With stretch set the row takes the leftover height; otherwise it sizes to its content.
		/// </summary>
		private void AddToRowWithContent(UIElement content, Grid configurationOptionsPanel, bool stretch)
		{
			configurationOptionsPanel.Children.Add(content);
			RowDefinition row = new RowDefinition();
			configurationOptionsPanel.RowDefinitions.Add(row);
			Grid.SetRow(content, configurationOptionsPanel.RowDefinitions.Count - 1);
			content.Measure(new Size(double.MaxValue, double.MaxValue));
			row.Height = stretch ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Auto);
		}

		/// <summary>
		/// Returns positionY unchanged, because the vertical position comes from the order in which
		/// rows are added, not from this value.
		/// </summary>
		public double LayoutOptionGroup(OptionGroup optionGroup, int level, double positionY, Grid configurationOptionsPanel)
		{
			double heightBetweenOptions = 5;
			// Five points of indent per level, so level 1 gives 5 and level 2 gives 10.
			double indentation = level * heightBetweenOptions;

			ContentControl contentContainer = null;
			
			//Create a grid to hold this group in...
			Grid grid = new Grid();
			
			//Decorative element for groups, when they have titles
			if (optionGroup.Type == OptionGroup.OptionGroupTypes.TitledGroup)
			{
				// The title becomes its own panel row above the group's grid, and a top-level
				// title gets a dark background. Raising level indents the group's options one step
				// further: a titled group at level 1 places its options at 10.
				if (optionGroup.Title != null && optionGroup.Title != "")
				{
					TextBlock label = new TextBlock();
					label.HorizontalAlignment = HorizontalAlignment.Stretch;
					label.FontSize = 10;
					label.Text = optionGroup.Title;
					label.Height = 20;
					label.FontWeight = FontWeights.Bold;
					label.Margin = new Thickness(0, 0, 0, 0);
					label.Padding = new Thickness(indentation, 0, 2, 0);
					AddToRowWithContent(label, configurationOptionsPanel, false);
					if (level == 1)
					{
						label.Margin = new Thickness(0, 2, 0, 0);
						label.Padding = new Thickness(indentation, 2, 2, 0);
						label.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#555"));
					}
					level++;
				}
			}
			else if(optionGroup.Type == OptionGroup.OptionGroupTypes.Expander)
			{
				// An expander wraps the group's grid instead of showing a label, and the level is
				// not raised.
				contentContainer = new AnimatedExpander();
				if (optionGroup.Title != null && optionGroup.Title != "")
				{
					(contentContainer as AnimatedExpander).Header = optionGroup.Title;
				}
			}
			else if (optionGroup.Type == OptionGroup.OptionGroupTypes.Group)
			{
				//No decorations for anonymous groups
			}

			indentation = level * heightBetweenOptions;

			// Collects controls side by side, one column each, until a control with NewLine closes
			// the row.
			Grid rowHolder = CreateRowGrid(indentation);

			OptionControl previousOptionControl = null;
			//Create each option
			foreach(Option option in optionGroup.Options)
			{
				foreach (OptionControl optionControl in option.OptionControls)
				{
					ControlInterface controlInterface = null;
					// Each control type maps to one control class, and an unknown type throws,
					// which SetActiveConfiguration catches.
					switch (optionControl.Type)
					{
						case OptionControl.ControlType.String:
							controlInterface = new ConfigurationTextBox();
							break;
						case OptionControl.ControlType.TrackBar:
							controlInterface = new ConfigurationTrackBar();
							break;
						case OptionControl.ControlType.ComboBox:
							controlInterface = new ConfigurationSimpleComboBox();
							break;
						case OptionControl.ControlType.Button:
							controlInterface = new ConfigurationButton();
							break;
						case OptionControl.ControlType.FileChooser:
							controlInterface = new ConfigurationFileChooser();
							break;
						case OptionControl.ControlType.StringList:
							controlInterface = new ConfigurationStringList();
							break;
						case OptionControl.ControlType.FileFilter: 
							controlInterface = new ConfigurationFileFilter();
							break;
						case OptionControl.ControlType.CheckBox:
							controlInterface = new ConfigurationCheckBox();
							break;
						case OptionControl.ControlType.RadioButtonGroup:
							controlInterface = new ConfigurationRadioButtonGroup();
							break;
						case OptionControl.ControlType.SettingsEditor:
							controlInterface = new ConfigurationSettingsEditor();
							break;
						case OptionControl.ControlType.TokenList:
							controlInterface = new ConfigurationTokenList();
							break;
						case OptionControl.ControlType.Mapper:
							controlInterface = new ConfigurationMapper();
							break;
						case OptionControl.ControlType.MapperNew:
							controlInterface = new ConfigurationMapperNew();
							break;
						case OptionControl.ControlType.TimeCode:
							controlInterface = new ConfigurationTimeCode();
							break;	
						case OptionControl.ControlType.PasswordBox:
							controlInterface = new ConfigurationPasswordBox();
							break;
						case OptionControl.ControlType.MaskedDefaultTextBox :
							controlInterface = new ConfigurationMaskDefaultTextBox();
							break;
						default:
							throw new Exception("Control type not mapped: " + optionControl.Type);
					}
						
					// Options with the id "username" or "password" are forced to the password
					// value type, whatever the configuration says.
					if (option.Id == "username" || option.Id == "password")
					{
						option.ValueType = OptionValue.ValueTypes.Password;
					}

					Grid controlContainer = new Grid();
					controlContainer.Margin = new Thickness(0, 0, 5, 0);

					// FileFilter controls never get a label.
					if (option.Title != null && option.Title != "" && optionControl.Type != OptionControl.ControlType.FileFilter)
					{
						TextBlock optionLabel = new TextBlock();
						optionLabel.TextWrapping = TextWrapping.Wrap;
						optionLabel.VerticalAlignment = VerticalAlignment.Stretch;
						controlContainer.Children.Add(optionLabel);
						if (level == 1)
							optionLabel.FontSize = 10;

						 optionLabel.Margin = new Thickness(2, 3, 4, 0);

						int labelMaxWidth = 135;
						optionLabel.Text = option.Title;

						// If the previous control did not end its line, this control continues the
						// same row and its label column just fits the text. Otherwise the label is
						// limited to 135 minus the indentation, for example 125 at indentation 10.
						// That width is fixed for controls that end the row, so stacked labels
						// line up, and it is a star column capped at that width otherwise.
						bool useSeparateColumns = true;
						if (previousOptionControl != null && !previousOptionControl.NewLine)
						{
							useSeparateColumns = false;
						}

						if (optionControl.NewLine && useSeparateColumns)
						{
							controlContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(labelMaxWidth - indentation) });
						}
						else if (useSeparateColumns)
						{
							controlContainer.ColumnDefinitions.Add(new ColumnDefinition()
									{MaxWidth = labelMaxWidth - indentation, Width = new GridLength(1, GridUnitType.Star)});
						}
						else
						{
							controlContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) });
						}
						Grid.SetColumn(optionLabel, 0);
					}

					FrameworkElement newControl = (FrameworkElement)controlInterface;
					// Binds the control to this option and to this control description.
					controlInterface.AttachOption(option, optionControl);

					ColumnDefinition cd = new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)};
					// A width of 0 chars stretches the control across a star column. Otherwise its
					// width is charWidthInPoints times the chars plus 10, in an auto column, so 20
					// chars gives 20 × charWidthInPoints + 10.
					if (optionControl.WidthInChars == 0)
					{
						newControl.HorizontalAlignment = HorizontalAlignment.Stretch;
						newControl.Width = double.NaN;
					}
					else // if absolute, calculate width
					{
						cd = new ColumnDefinition {Width = new GridLength(0, GridUnitType.Auto)};
						newControl.Width = (LookAndFeel.charWidthInPoints * optionControl.WidthInChars) + 10;
					}

					// A settings editor without a set height fills vertically, and it and its row
					// lose their margins.
					if (optionControl.HeightInChars == 0 && optionControl.Type == OptionControl.ControlType.SettingsEditor)
						{
							newControl.Height = double.NaN;
							newControl.VerticalAlignment = VerticalAlignment.Stretch;
						}

					// special margins for complex controls
					if (optionControl.Type == OptionControl.ControlType.SettingsEditor)
					{
						controlContainer.Margin = new Thickness(0);
						rowHolder.Margin = new Thickness(0);
					}
					else
					{
						newControl.Margin = new Thickness(0, 0, 0, 3);
					}

					controlContainer.Children.Add(newControl);
					controlContainer.ColumnDefinitions.Add(cd);
					Grid.SetColumn(newControl, controlContainer.ColumnDefinitions.Count - 1);
					// Raises the control 1000 above its stacking order so that it draws over
					// siblings such as its label.
					Panel.SetZIndex(newControl, Panel.GetZIndex(newControl) + 1000);

					// add new columns and controls to the row
					ColumnDefinition rowCd = new ColumnDefinition();
					// Row columns share space as stars, except for fixed-width controls, which get
					// an auto column sized to them.
					if (optionControl.WidthInChars > 0)
					{
						rowCd.Width = new GridLength(0, GridUnitType.Auto);
					}
					rowHolder.ColumnDefinitions.Add(rowCd);
					rowHolder.Children.Add(controlContainer);
					Grid.SetColumn(controlContainer, rowHolder.ColumnDefinitions.Count - 1);

					// The finished row goes into the group grid, and a new row grid with the same
					// indentation starts.
					if (optionControl.NewLine)
					{
						AddToRowWithContent(rowHolder, grid, false);
						rowHolder = CreateRowGrid(indentation);
					}
					previousOptionControl = optionControl;
				}
			}
			// Flushes a last row that no NewLine control closed.
			if (rowHolder.Children.Count > 0) // we ended but the last row didn't
			{
				AddToRowWithContent(rowHolder, grid, false);
			}
			// The group grid goes inside the expander when there is one, or else straight into the
			// panel as a row.
			if (contentContainer != null)
			{
				contentContainer.Content = grid;
				AddToRowWithContent(contentContainer, configurationOptionsPanel, false);
			}
			else
			{
				AddToRowWithContent(grid, configurationOptionsPanel, false);
			}
			
			//When all the options for this group have been created, render the sub groups
			foreach (OptionGroup childGroup in optionGroup.ChildGroups)
			{
				// Children receive the level after any title increment, so they indent under a
				// titled parent, and their rows come after all of the parent's options.
				positionY = LayoutOptionGroup(childGroup, level, positionY, configurationOptionsPanel);
			}
			
			return positionY;
		}

		/// <summary>
		/// Uses the standard top margin from LookAndFeel.
		/// </summary>
		private Grid CreateRowGrid(double indentation)
		{
			return CreateRowGrid(indentation, LookAndFeel.optionRowHeightMargin);
		}

		private Grid CreateRowGrid(double indentation, double topMargin)
		{
			return new Grid() { Margin = new Thickness(indentation, topMargin, 0, 0) };
		}
	}
}
