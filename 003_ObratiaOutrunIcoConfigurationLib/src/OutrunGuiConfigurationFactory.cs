using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using Obratia.Outrun.Ico.ConfigurationLibrary.GeneratedClasses.OutrunGui;
using Obratia.Outrun.Utilities.Localization;
using Obratia.Outrun.Utilities.Logging;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
   /// <summary>
   /// Sets up the gui configurations (dashboards) and its option groups and options, 
   /// from "gui.xml" and "properties.xml" and returns it as a "Configuration" - object.
   /// "Configuration" - objects is the base for both "ExportConfiguration"(mediator) 
   /// and "PluginConfiguration"(plugins).
   /// 
   /// The configuration is provided with all it needs to be presented in a user interface.
   /// The creater of this configuration, however, do not decide on how the dashboard will
   /// finally be presented.
   /// 
   /// This is a singleton class
   /// </summary>
   public sealed class OutrunGuiConfigurationFactory
   {
      /// <summary>
      /// The single instance is built once when the type is first touched; the private constructor
      /// keeps other code from making a second one.
      /// </summary>
      private static readonly OutrunGuiConfigurationFactory instance = new OutrunGuiConfigurationFactory();
      private OutrunGuiConfigurationFactory()
      {
      }

      /// <summary>
      /// Default pluginconfiguration-id if no pluginconfiguration is defined in gui.xml.
      /// </summary>
      private const string defaultGroupId = "defaultGroupId";


      public static OutrunGuiConfigurationFactory Instance
      {
         get { return instance; }
      }


      /// <summary>
      /// This id also keys the group for ungrouped options in RootOptionGroupDictionary, so lookups
      /// by it only succeed when gui.xml has an options element.
      /// </summary>
      public string DefaultGroupId
      {
         get { return defaultGroupId; }
      }

      /// <summary>
      /// Parse as string, int, double, float or bool.
      /// (For list only string is supported)
      /// </summary>
      /// <param name="value"></param>
      /// <param name="valueType"></param>
      /// <returns>Value represented by string as string, int, double, float or bool.</returns>
      public object ParseValue(string value, guisGuiOptionsOptionType valueType)
      {
         // Any type outside the listed cases yields null rather than an error, so callers may
         // store a null value.
         switch (valueType)
         {
            case guisGuiOptionsOptionType.@string:
               return value;
            case guisGuiOptionsOptionType.@bool:
               // Only the exact text "1" counts as true; "true", "0", an empty string and null all
               // give false.
               if (value == "1")
                  return true;
               else
                  return false;
            // List values are built item by item from the list element, so a whole value is never
            // parsed as one.
            case guisGuiOptionsOptionType.list:
               // LISTS should not be value parsed:
               throw new Exception("Lists should not be value parsed");
            case guisGuiOptionsOptionType.@int:
               return int.Parse(value);
            case guisGuiOptionsOptionType.@double:
               try
               {
                  // Commas become dots first, so "2,5" is read as "2.5" in the invariant culture;
                  // if that fails, the second attempt turns dots into commas instead.
                  return double.Parse(value.Replace(",", "."), CultureInfo.InvariantCulture); // Parse value that has a number only - i.e. not localized
               }
               catch
               {
                  // A value with both separators, such as "1.234,5", has only one of them
                  // rewritten in each attempt, so it can fail in both.
                  return double.Parse(value.Replace(".", ",")); // Parse value that has a localizied number
               }
            case guisGuiOptionsOptionType.@float:
               try
               {
                  return float.Parse(value.Replace(",", "."), CultureInfo.InvariantCulture); // Parse value that has a number only - i.e. not localized
               }
               catch
               {
                  return float.Parse(value.Replace(".", ",")); // Parse value that has a localizied number
               }
            default:
               return null;
         }
      }


      /// <summary>
      /// valueAsString is an object because list types arrive as a PropertyList and the other types
      /// arrive as text.
      /// </summary>
      private object ParsePropertyValue(OptionValue.ValueTypes type, object valueAsString)
      {
         object objValue = null;
         switch (type)
         {
            case OptionValue.ValueTypes.Integer:
               objValue = int.Parse(valueAsString.ToString());
               break;
            case OptionValue.ValueTypes.String:
               objValue = valueAsString.ToString();
               break;
            case OptionValue.ValueTypes.Float:
               // Float covers both FLOAT and DOUBLE constraints, so the value is stored as a
               // double. A property's text has the current culture's separator and gui XML a dot,
               // so commas become dots and the invariant culture reads both.
               objValue = double.Parse(valueAsString.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
               break;
            case OptionValue.ValueTypes.Boolean:
               // bool.Parse accepts "true" and "false" in any letter case; "1" and "0" are taken
               // as a fallback and any other text throws.
               try
               {
                  objValue = bool.Parse(valueAsString.ToString());
               }
               catch
               {
                  // Equals on the object compares against the string, so this fallback only
                  // matches when the value passed in is a string.
                  if (valueAsString.Equals("1"))
                  {
                     objValue = true;
                  }
                  else if (valueAsString.Equals("0"))
                  {
                     objValue = false;
                  }
                  else
                  {
                     throw new Exception("Value cannot be parsed as bool: " + valueAsString);
                  }
               }
               break;
            case OptionValue.ValueTypes.StringList:
               objValue = new List<string>();
               // The cast gives null for anything that is not a PropertyList, so a plain string
               // passed here for a list option throws.
               foreach (PropertyString p in (valueAsString as PropertyList).Value)
               {
                  (objValue as List<string>).Add(p.Value);
               }
               break;
            case OptionValue.ValueTypes.IntegerList:
               // LISTS should not be value parsed:
               throw new Exception("Lists should not be value parsed");
         }
         return objValue;
      }

      /// <summary>
      /// Generate List of CONFIGURATIONS from the supplied "guisGui" items, see "GeneratedClasses.cs"
      /// and "gui.xml".
      /// </summary>
      public List<Configuration> GenerateConfigurationsFromGui(ConfigurationManager configurationManager, guis guis, Properties configurationProperties, Properties valuesProperties)
      {
         var guiConfigurationList = new List<Configuration>();

         // Go throug all "guis" elements - each "gui" object, see "GeneratedClass.cs"
         // and "gui.xml" - create a new Configuration object for each one;
         foreach (guisGui gui in guis.gui)
         {
            // An id attribute left out in gui.xml becomes "undefined_id", so several such
            // dashboards share that id.
            String _pluginConfigurationId = gui.id ?? "undefined_id";

            PluginConfiguration pluginConfiguration = null;

            // Initialize a new GuiConfiguration:
            pluginConfiguration = new PluginConfiguration(configurationManager, _pluginConfigurationId, gui, valuesProperties);

            // Options are filled in after construction, so the configuration keeps the values from
            // valuesProperties that its constructor received.
            GenerateConfiguration(pluginConfiguration, gui, configurationProperties, valuesProperties);

            guiConfigurationList.Add(pluginConfiguration);
         }
         return guiConfigurationList;
      }


      /// <summary>
      /// Create "configuration"/dashboard based on the supplied properties.
      /// </summary>
      /// <param name="gui">gui is derived from "gui.xml".</param>
      /// <param name="configurationProperties">From file "properties.xml".</param>
      /// <param name="valuesProperties">Set by user through interface, e.g "JobTicket".</param>
      public void GenerateConfiguration(PluginConfiguration configuration, guisGui gui,
         Properties configurationProperties, Properties valuesProperties)
      {
         // Map used to fill up the option groups with options:
         Dictionary<string, OptionGroup> optionGroupDictionary = new Dictionary<string, OptionGroup>();


         if (configuration.Name == null)
            configuration.Name = "No Name";

         // Without a "configuration" root in the values there is nowhere to read set values from,
         // so generation stops here.
         if (!valuesProperties.hasProperty("configuration"))
         {
            string error = "Cannot generete configuration because \"configuration\", is missing in root of ValuesProperties.";
            Logger.Log(Logger.LogLevel.Warn, this, error);
            throw new Exception(error);
         }

         // The first "configuration" is for internal usage at the Java-side.
         // " .  .  >>>getProperties("configuration")<<<   .getProperties("configuration")":
         // The second "configuration" is where all the option elements are placed.
         Properties configurationValues = valuesProperties.getProperties("configuration").getProperties("configuration");
         // When the inner "configuration" level is absent, option values are read straight from
         // the outer one.
         if (configurationValues == null) 
            configurationValues =  valuesProperties.getProperties("configuration");

         // For each option a reference constraint will be referenced. This will decide 
         // how/what the option is valid for.
         ConstraintDb configurationConstraintDb = (ConstraintDb) configurationProperties.getConstraint("configuration-constraints");

         // Go throug all "option" elements 
         // (A "option" can be referenced from more than one dashboard, but represents the same property value)


         /* >>>>>>>>>>>>>>>> CREATE OPTION GROUPS (IF ANY): <<<<<<<<<<<<<<<<<<<*/

         Properties defaultConfigurationProperties = configurationProperties.getProperties("default-configuration");

         // Create option groups if they are defined.
         if (gui.options != null)
         {
            if (gui.options.optiongroup != null)
            {
               foreach (guisGuiOptionsOptiongroup ogp in gui.options.optiongroup)
               {
                  OptionGroup optionGroup = new OptionGroup();
                  optionGroup.Id = ogp.id;
                  optionGroup.Title = ogp.title;
                  // The group type is carried across by enum name, so both enums must keep the
                  // same member names or Enum.Parse throws.
                  optionGroup.Type = (OptionGroup.OptionGroupTypes)Enum.Parse(typeof(OptionGroup.OptionGroupTypes), ogp.type.ToString());
                  // A duplicate group id throws here already, before the root-group check below,
                  // whether or not the group has a parent.
                  optionGroupDictionary.Add(optionGroup.Id, optionGroup);

                  if (ogp.parentId != null)
                  {
                     // This group is a target for options and a child in a group
                     optionGroup.ParentId = ogp.parentId;
                     // The parent must be declared earlier in gui.xml; a parent that comes later
                     // or does not exist throws KeyNotFoundException.
                     optionGroupDictionary[optionGroup.ParentId].ChildGroups.Add(optionGroup);
                  }
                  else // Else it is only a root group.
                  {
                     try
                     {
                        configuration.RootOptionGroupDictionary.Add(optionGroup.Id, optionGroup);
                     }
                     catch (ArgumentException e)
                     {
                        var error = "The option group id is already defined: " + optionGroup.Id;
                        Logger.Log(Logger.LogLevel.Warn, this, error);
                        throw new ArgumentException(error, e);
                     }
                  }
               }
            }

            // Add the default option group (subjectively) "off any group".
            // Read and discard this group - that is ok, it is only needed once 
            // because the options are added using a reference to the object.
            OptionGroup defaultGroup = new OptionGroup();
            defaultGroup.Id = defaultGroupId; // "General" cannot be used because it has to be constant among languages!
            // This group is only added when gui.xml has an options element; options placed in no
            // group depend on it being there.
            configuration.RootOptionGroupDictionary.Add(defaultGroup.Id, defaultGroup);
         }



         /* >>>>>>>>>>>>>>>> POPULATE THE OPTION GROUPS: <<<<<<<<<<<<<<<<<<<*/

         // Go through all the options.
         if (gui.options != null && gui.options.option != null)
         {
            foreach (guisGuiOptionsOption guiOption in gui.options.option)
            {
               //			 Create the new option ( an option is used multiple times 
               //			 in a config if it is included by multiple dashboards).

               Option option = null;
               try
               {
                  // A missing id makes Replace throw, and that is reported as "option missing id".
                  // The "private::" prefix is stripped so the id matches the constraint and value
                  // keys.
                  option = new Option(configuration, guiOption.id.Replace("private::", ""));
               }
               catch (Exception)
               {
                  string error = "option missing id";
                  Logger.Log(Logger.LogLevel.Warn, this, error);
                  throw new Exception(error);
               }

               Constraint thisConstraint = null;
               try
               {
                  // A lookup that throws is handled the same way as one that returns null: both
                  // end in the missing-constraint error below.
                  thisConstraint = configurationConstraintDb.get_referenced(option.Id);
               }
               catch
               {
               }
               if (thisConstraint == null)
               {
                  // If the given constraints seems to missing.
                  var error = "constraint for configuration: " + option.Id + ", option.id: " + option.Id + " missing - i.e. it does not exist";
                  Logger.Log(Logger.LogLevel.Warn, this, error);
                  throw new Exception(error);
               }


               if (guiOption.limited != null)
               {
                  foreach (guisGuiOptionsOptionLimited limit in guiOption.limited)
                  {
                     // The limit applies.
                     option.FilteredBy.Add(limit.by);
                  }
               }
               // Set default value reference object and value type based on the constraints
               // (constraints are "properties.xml").
               switch (thisConstraint.property_kind())
               {
                  case PropertyKind.STRING:
                     option.ValueType = OptionValue.ValueTypes.String;
                     break;
                  case PropertyKind.URI:
                     option.ValueType = OptionValue.ValueTypes.String;
                     break;
                  case PropertyKind.FILE:
                     option.ValueType = OptionValue.ValueTypes.String;
                     break;
                  case PropertyKind.BOOLEAN:
                     option.ValueType = OptionValue.ValueTypes.Boolean;
                     break;
                  case PropertyKind.INTEGER:
                     option.ValueType = OptionValue.ValueTypes.Integer;
                     break;
                  case PropertyKind.LOCATION:
                     option.ValueType = OptionValue.ValueTypes.String;
                     break;
                  case PropertyKind.FLOAT:
                     option.ValueType = OptionValue.ValueTypes.Float;
                     break;
                  case PropertyKind.DOUBLE:
                     option.ValueType = OptionValue.ValueTypes.Float;
                     break;
                  case PropertyKind.STRING_LIST:
                     option.ValueType = OptionValue.ValueTypes.StringList;
                     break;
                  // INTEGER_LIST and any unknown kind end up here, so an option of that kind stops
                  // generation of the whole configuration.
                  case PropertyKind.INTEGER_LIST: // This type should not be in use.
                  default:
                     var error = "This value type (ContraintType) is not supported: " + thisConstraint.property_kind();
                     Logger.Log(Logger.LogLevel.Warn, this, error);
                     throw new Exception(error);
               }


               /*  >>>>>>>>>>>>>>>> SET DEFAULT VALUE: <<<<<<<<<<<<<<<<<<<*/

               // ... default-configuration (properties.xml).
               // (If no value is set here, this value will not be used).
               var defaultValueReferenceSet = false;
               // Precedence of defaults: properties.xml first, then the gui.xml value, then a set
               // value from the values properties; each later one overwrites the earlier.
               if (defaultConfigurationProperties.getProperty(option.Id) != null)
               {
                  try {
                  // The type is read through option.Value.ValueType, which must already match the
                  // ValueType set above for the right parser to be used.
                  option.DefaultValue.SetValue(this.ParsePropertyValue(option.Value.ValueType, defaultConfigurationProperties.getProperty(option.Id).ToString()));
                  defaultValueReferenceSet = true;
                  }
                  catch (Exception)
                  {
                     string error = "Default value is not in the right format: , option: " + option.Id;
                     Logger.Log(Logger.LogLevel.Warn, this, error);
                     throw new Exception(error);
                  }
               }




               // ... from gui.xml
               if (guiOption.value != null)
               {
                  try {
                     // The gui.xml value is parsed by its own declared type, not by the constraint
                     // type, and it is also copied into the current value.
                     option.DefaultValue.SetValue(this.ParseValue(guiOption.value, guiOption.type));
                  option.Value.SetValue(option.DefaultValue.Value);
                  defaultValueReferenceSet = true;
                  }
                  catch (Exception)
                  {
                     string error = "Default value is not in the right format: " + guiOption.value + ", option: " + option.Id;
                     Logger.Log(Logger.LogLevel.Warn, this, error);
                     throw new Exception(error);
                  }
               }

               // Override DefaultValueReference if set with another value:
               try
               {
                  // Any exception from the lookup, including the re-thrown format error just
                  // below, lands in the outer catch, so a set value in the wrong format only leads
                  // to the fallback and is not reported.
                  if (configurationValues.get_referenced(option.Id) != null)
                     {
                        try {
                      option.DefaultValue.SetValue(this.ParsePropertyValue(option.Value.ValueType, configurationValues.get_referenced(option.Id)));
                           }
                  catch (Exception)
                  {
                     string error = "Set value is not in the right format: , option: " + option.Id;
                     Logger.Log(Logger.LogLevel.Warn, this, error);
                     throw new Exception(error);
                  }
                     }
               }
               catch
               {
                  // No value is set - use default zero/null/false
                  if (!defaultValueReferenceSet)
                  {
                     Logger.Log(Logger.LogLevel.Debug, this, "No default value for: " + option.Id);

                     // Only String and Boolean receive a fallback; numeric and list options keep
                     // whatever default the Option gives them.
                     if (option.ValueType == OptionValue.ValueTypes.String)
                        option.DefaultValue.SetValue("");
                     else if (option.ValueType == OptionValue.ValueTypes.Boolean)
                        option.DefaultValue.SetValue(false);
                  }
               }




               // >>>>>>>>>>>>>>>> READ LABELS: <<<<<<<<<<<<<<<<<<<

               // Look up (i.e.  spot the group) the label referenced

               // (see 'Option: id="..."' above, 
               // and the value of the label which the option's reference - see beneath:
               // "info{configuration}{user_gui_advanced}{original-allowable-image-types}{label}
               // "option.id + {label}" gives an address in: "configuration.Properties":
               // e.g.: 'info{configuration}' + '{user_gui_advanced}' + '{original-allowable-image-types}{label}'
               // (name-label is "info{configuration}{user_gui_advanced}{original-allowable-image-types}{name}"
               // The name(/reference) of the group:
               try
               {
                  // The label key is "info{configuration}" plus each brace segment of the id, then
                  // "{label}". Example: id "a{b}" becomes "info{configuration}{a}{b}{label}".
                  string[] id = option.Id.Split('{');
                  string label = "info{configuration}";
                  foreach (string s in id)
                  {
                     label += "{" + s.Replace("}", "") + "}";
                  }
                  label += "{label}";
                  var label_value = ((configurationProperties.get_referenced(label) as PropertyString).Value);

                  // Localize...
                  option.Title = Localizer.GetText(label_value);
               }
               catch
               {
                  Logger.Log(Logger.LogLevel.Warn, this, "Unable to get label for option: " + option.Id);
                  // The fallback title is the last brace segment of the id; "a{b}" gives "b", and
                  // an id with no braces is used as it is.
                  option.Title = option.Id.Split('{')[option.Id.Split('{').Length - 1].Trim().Replace("}", "");
               }


               // >>>>>>>>>>>>>>>> ADD OPTION TO ITS GROUP: <<<<<<<<<<<<<<<<<<<

               if (guiOption.optionGroupId != null)
               {
                  // An unknown group id throws KeyNotFoundException and is not turned into the
                  // message below.
                  optionGroupDictionary[guiOption.optionGroupId].Options.Add(option);
               }
               else
               {
                  try
                  {
                     // This fails when gui.xml has no options element, so the default group was
                     // never added.
                     configuration.RootOptionGroupDictionary[defaultGroupId].Options.Add(option);
                  }
                  catch (Exception)
                  {
                     string error = "Groups are defined but this option is not contained in one (put it in a group): " + option.Id;
                     Logger.Log(Logger.LogLevel.Warn, this, error);
                     throw;
                  }
               }


               // >>>>>>>>>>>>>>>> SET FORMAT RESTRICTIONS: <<<<<<<<<<<<<<<<<<<

               if (guiOption.minSpecified)
               {
                  FormatRestriction minRestriction = new FormatRestriction();
                  // The limit is stored as text through float formatting under the current
                  // culture, and is read back with the same culture.
                  minRestriction.RestrictionValueAsFloat = guiOption.min;
                  option.Value.AddFormatRestriction(FormatRestriction.FormatRestrictionType.minInclusive, minRestriction);
               }
               if (guiOption.maxSpecified)
               {
                  FormatRestriction maxRestriction = new FormatRestriction();
                  maxRestriction.RestrictionValueAsFloat = guiOption.max;
                  option.Value.AddFormatRestriction(FormatRestriction.FormatRestrictionType.maxInclusive, maxRestriction);
               }


               // >>>>>>>>>>>>>>>> ADD CONTROLS: <<<<<<<<<<<<<<<<<<<

               // Add controls to the options that is used in the user interface.
               // E.g. text fields, combo boxes(combo boxes must also bave values - the item values).
               CreateControls(guiOption, option);


               // >>>>>>>>>>>>>>>> ADD OPTION ITEMS: <<<<<<<<<<<<<<<<<<<
               // Add options items to the option.
               // - if is on or off for boolean values.
               // - a set of option values for a combobox etc.

               // >>>>>>>>>>>>>>> Add the on-value for boolean: <<<<<<<<<<<<<<<<<<<<
               if (guiOption.enables != null)
               {
                  // It works in the way that it just defines a on-value i.e. "Add" this element
                  // to the config - the off-value must be 'null' by default(off).
                  // Hence; there can only be onvalue on a boolean.
                  OptionItem optionItem = new OptionItem(option);
                  // The "on" item carries no enablers; only the "off" item lists the options in
                  // enables, each with IsEnabling false.
                  optionItem.Value.SetValue(true);
                  option.OptionItems.Add(optionItem);
                  
                  // Add the 'off-option-item':
                  optionItem = new OptionItem(option);
                  optionItem.Value.SetValue(false);
                  foreach (string enableOption in guiOption.enables)
                  {
                     string thisEnableOption = enableOption;
                     OptionEnabler optionEnabler = new OptionEnabler(configuration.Id, thisEnableOption, false);
                     optionItem.Enablers.Add(optionEnabler);
                  }
                  option.OptionItems.Add(optionItem);
               }

               // >>>>>>>>>>>>>>>> Add a list of option items: <<<<<<<<<<<<<<<<<<<<
               // If option is a list of items create the list items:
               if (guiOption.list != null)
               {
                  // Gathers every target that any item enables, so items that do not enable it can
                  // be given an explicit disabling enabler below.
                  var _enabledOptions = new List<string>();  // Keep track of options enabled - use for creating the off-options later

                  foreach (guisGuiOptionsOptionListItem item in guiOption.list.item)
                  {
                     OptionItem optionItem = new OptionItem(option);
                     try
                     {
                        optionItem.Value.SetValue(this.ParsePropertyValue(option.Value.ValueType, item.value));
                     }
                     catch (Exception)
                     {
                        string error = "Item value is not in the right format: " + item.value + ", option: " + option.Id;
                        Logger.Log(Logger.LogLevel.Warn, this, error);
                        throw new Exception(error);
                     }
                     optionItem.Title = item.title;

                     if (item.Items != null)
                     {
                        foreach (object o in item.Items)
                        {
                           // An ITEM DOES ENABLE
                           if (o is guisGuiOptionsOptionListItemEnables)
                           {
                              //enable.option has 0 or more option/enable elements
                              guisGuiOptionsOptionListItemEnables enable = (guisGuiOptionsOptionListItemEnables)o;
                              foreach (var enabledValue in enable.option)  // Enable options
                              {
                                 var thisEnableOption = enabledValue;
                                 // Keep track of enabled options:
                                 if (!_enabledOptions.Contains(thisEnableOption))
                                    _enabledOptions.Add(thisEnableOption);

                                 // Add the enable value to the OptionItem:
                                 OptionEnabler optionEnabler = new OptionEnabler(configuration.Id, thisEnableOption, true);
                                 optionItem.Enablers.Add(optionEnabler);
                              }
                           }
                           // AN ITEM LIMITS <limits>
                           else if (o.GetType() == typeof(guisGuiOptionsOptionListItemLimits))
                           {
                              guisGuiOptionsOptionListItemLimits limit = (guisGuiOptionsOptionListItemLimits)o;
                              foreach (guisGuiOptionsOptionListItemLimitsLimit guilimit in limit.limit)
                              {
                                 Filter filter = new Filter { Id = guilimit.id };
                                 foreach (guisGuiOptionsOptionListItemLimitsLimitItem i in guilimit.list)
                                 {
                                    OptionValue ov = new OptionValue();
                                    ov.SetValue(i.value);
                                    filter.Values.Add(ov);
                                 }
                                 optionItem.Filters.Add(filter);
                              }
                           }
                           // AN ITEM SETS OTHER OPTIONS
                           else if (o.GetType() == typeof(guisGuiOptionsOptionListItemObject))
                           {
                              guisGuiOptionsOptionListItemObject item_dict = (guisGuiOptionsOptionListItemObject)o;

                              // Keys and strings are paired by index, so the string array must be
                              // at least as long as the key array or this throws.
                              for (int i = 0; i < item_dict.dict.key.Length; i++)
                              {
                                 ExternalValueSetter setter = new ExternalValueSetter();
                                 setter.ConfigurationId = configuration.Id;
                                 setter.OptionId = item_dict.dict.key[i];

                                 OptionValue value = new OptionValue();
                                 value.SetValue(item_dict.dict.@string[i]);

                                 setter.Value = value;

                                 optionItem.ExternalValueSetters.Add(setter);
                              }
                           }

                        }
                     }
                     // Add item to option.
                     option.OptionItems.Add(optionItem);
                  }

                  // Inspects all ITEM and adds non enabling enablers
                  foreach (OptionItem itemWithEnablerCandidates in option.OptionItems)
                  {
                     // Handle non enabling enablers:
                     // For each item - For each _enabledOption(not already present 
                     // in the item Enabler list) add a non enabling enabler:
                     foreach (var _enabledOption in _enabledOptions)
                     {
                        bool enablerExists = false;
                        foreach (OptionEnabler enablerToCheckForTarget in itemWithEnablerCandidates.Enablers)
                        {
                           if (enablerToCheckForTarget.OptionId.Equals(_enabledOption))
                           {
                              // The target was an enablig enabler
                              enablerExists = true;
                           }
                        }
                        if (!enablerExists)
                        {
                           OptionEnabler nonEnablingEnabler = new OptionEnabler(configuration.Id, _enabledOption, false);
                           itemWithEnablerCandidates.Enablers.Add(nonEnablingEnabler);
                        }
                     }
                  }

                  // Inspects all ITEM and clean up/remove all non enabling enablers that 
                  // has an accopaning enabling enabler. This gives priority to
                  // an enabling enabler if it is present.
                  foreach (OptionItem itemToCheckForWrongPrioritizedEnablers in option.OptionItems)
                  {
                     // The loop runs over a copy because the remove below changes the live list;
                     // when a target has both kinds of enabler, the enabling one is kept.
                     foreach (OptionEnabler enablerToInspect in itemToCheckForWrongPrioritizedEnablers.Enablers.ToArray())
                     {
                        // Inspect non enabling enabler
                        if (enablerToInspect.IsEnabling == false)
                        {
                           // If non enabling enabler
                           // Go through all other item enablers
                           foreach (OptionEnabler enableToInspectAgainst in itemToCheckForWrongPrioritizedEnablers.Enablers)
                           {
                              // Look for an enabling(item) enabler with same target
                              if (enableToInspectAgainst.OptionId.Equals(enablerToInspect.OptionId) && enableToInspectAgainst.IsEnabling)
                              {
                                 // Enabling declaration found remove non enabling declaration:
                                 itemToCheckForWrongPrioritizedEnablers.Enablers.Remove(enablerToInspect);
                              }
                           }
                        }
                     }
                  }
               }

               // The option is added only once it is complete; any throw above ends generation for
               // this gui, not just for this option.
               configuration.AddOption(option);
            }
         }
      }


      /// <summary>
      /// Create controls for this option (in the user interface).
      /// </summary>
      /// <param name="option"></param>
      private void CreateControls(guisGuiOptionsOption guiOption, Option option)
      {
         // Go through all the controls in the option
         // This is an example of a control description:
         //"<control type="text" orientation="horizontal" titleAlign="left" titlePosition="left" width="5" height="1">
         //    <controlparameter name="acceptEmptyText" value="false"/>
         //</control>""
         if (guiOption.control != null)
         {
            foreach (Control guiControl in guiOption.control)
            {
               // Create a control(in the user interface) based on gui.xml.
               OptionControl optionControl = new OptionControl(option);
               try
               {
                  // The control type is matched by name against ControlType, and an unknown name
                  // throws.
                  optionControl.Type = (OptionControl.ControlType)System.Enum.Parse(typeof(OptionControl.ControlType), (guiControl.type).ToString());
               }
               catch
               {
                  throw new Exception("Contol type not defined: " + guiControl.type);
               }
               // Orientation, title alignment and title position values not listed in these
               // switches leave the control's own defaults unchanged.
               switch (guiControl.orientation)
               {
                  case ControlOrientation.horizontal:
                     optionControl.ControlOrientation = OptionControl.ControlOrientationTypes.horizontal;
                     break;
                  case ControlOrientation.vertical:
                     optionControl.ControlOrientation = OptionControl.ControlOrientationTypes.vertical;
                     break;
               }

               switch (guiControl.titleAlign)
               {
                  case ControlTitleAlign.left:
                     optionControl.TitleAlign = OptionControl.TitleAlignTypes.left;
                     break;
                  case ControlTitleAlign.right:
                     optionControl.TitleAlign = OptionControl.TitleAlignTypes.right;
                     break;
                  case ControlTitleAlign.center:
                     optionControl.TitleAlign = OptionControl.TitleAlignTypes.center;
                     break;
               }


               switch (guiControl.titlePosition)
               {
                  case ControlTitlePosition.left:
                     optionControl.TitlePosition = OptionControl.TitlePositionTypes.left;
                     break;
                  case ControlTitlePosition.right:
                     optionControl.TitlePosition = OptionControl.TitlePositionTypes.right;
                     break;
                  case ControlTitlePosition.top:
                     optionControl.TitlePosition = OptionControl.TitlePositionTypes.top;
                     break;
                  case ControlTitlePosition.bottom:
                     optionControl.TitlePosition = OptionControl.TitlePositionTypes.bottom;
                     break;
               }

               // Width and height are required; a missing or non-numeric value throws
               // FormatException or ArgumentNullException.
               optionControl.WidthInChars = int.Parse(guiControl.width);
               optionControl.HeightInChars = int.Parse(guiControl.height);
               optionControl.NewLine = guiControl.newLine;

               // Go through ControlParameters
               if (guiControl.controlparameter != null)
               {
                  foreach (ControlControlparameter controlControlparameter in guiControl.controlparameter)
                  {
                     // A repeated parameter name throws ArgumentException from Dictionary.Add.
                     optionControl.ControlParameterDictionary.Add(controlControlparameter.name, controlControlparameter.value);
                  }
               }

               // Add the new control to the option.
               option.OptionControls.Add(optionControl);
            }
         }
      }
   }
}
