/*
 * Edits an option whose value is a list of strings as a collection of FilterString rows.
 * UpdateControlValue loads rows from the option's StringValueList. Each change to a row's Filter,
 * and each deletion, runs UpdateOptionValue, which collects every row's text in order and writes
 * the list back to the option. The IsUpdatingControlValue flag suppresses that write-back while
 * rows load. AttachOption must run before the other members, since they read the stored option.
 */
namespace Obratia.Ico.Inspector.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using Obratia.Outrun.Ico.ConfigurationLibrary;

    /// <summary>
    /// Interaction logic for ConfigurationStringList.xaml
    /// </summary>
    public partial class ConfigurationStringList : UserControl, ControlInterface
    {
        /// <summary>
        /// Scratch list reused for every write-back; UpdateOptionValue clears and refills it each
        /// time.
        /// </summary>
        List<string> allFilterStrings = new List<string>();
        public List<string> AllFilterStrings
        {
            get { return allFilterStrings; }
        }

        ObservableCollection<FilterString> observableFilterStrings = new ObservableCollection<FilterString>();
        public ObservableCollection<FilterString> ObserveAbleFilterStrings
        {
            get { return observableFilterStrings; }
        }




        public ConfigurationStringList()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        private Option option;

        public void AttachOption(Option option, OptionControl optionControl)
        {
            this.option = option;

            UpdateControlValue();
            UpdateState();
            option.OptionStateChanged += option_OptionStateChanged;
        }

        public void DetachOption()
        {
            option.OptionStateChanged -= option_OptionStateChanged;
        }

        #region Event handling

        private void option_OptionStateChanged(Object sender, ConfigurationEventArgs e)
        {
            UpdateState();
        }

        #endregion

        private void UpdateState()
        {
            this.IsEnabled = this.option.Enabled;
        }

        bool isUpdatingControlValue = false;
        public bool IsUpdatingControlValue
        {
            get { return isUpdatingControlValue; }
            set { isUpdatingControlValue = value; }
        }

        public void UpdateControlValue()
        {
            // Setting Filter below fires FilterChanged, which without this flag would push a
            // half-loaded list back to the option.
            this.IsUpdatingControlValue = true;

            observableFilterStrings.Clear();
            // A null list loads as no rows.
            if (option.Value.StringValueList != null)
            {
                foreach (string filter in option.Value.StringValueList)
                {
                    observableFilterStrings.Add(new FilterString(this) { Filter = filter });
                }
            }

            this.IsUpdatingControlValue = false;
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            // A new row starts with Filter null, which FilterChanged ignores, so the option stays
            // unchanged until text is entered.
            observableFilterStrings.Add(new FilterString(this));
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The sender's DataContext is its row; removing the row fires no FilterChanged, so the
            // shortened list is pushed explicitly.
            observableFilterStrings.Remove(((sender as Button).DataContext as FilterString));
            UpdateOptionValue();
        }

        /// <summary>
        /// Writes the rows' texts to the option in collection order, and does nothing while rows
        /// are loading.
        /// </summary>
        public void UpdateOptionValue()
        {
            if (!IsUpdatingControlValue)
            {
                allFilterStrings.Clear();
                foreach (FilterString filterString in observableFilterStrings)
                {
                    allFilterStrings.Add(filterString.Filter);
                }

                option.SetValue(allFilterStrings, true);
            }
        }
    }

    public class FilterString : DependencyObject
    {
        string filter;

        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        ConfigurationStringList configurationStringList;
        public ConfigurationStringList ConfigurationStringList
        {
            get { return configurationStringList; }
            set { configurationStringList = value; }
        }

        /// <summary>
        /// Called after the new value is stored; null values are ignored, so only non-null text
        /// triggers a write-back.
        /// </summary>
        static void FilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FilterString termFilter = d as FilterString;
            if (termFilter.Filter != null)
            {
                termFilter.ConfigurationStringList.UpdateOptionValue();
            }
        }

        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter",
                                        typeof(string),
                                        typeof(FilterString),
                                        new UIPropertyMetadata(null, FilterChanged));

        /// <summary>
        /// The owner is required because FilterChanged forwards every edit to its
        /// UpdateOptionValue.
        /// </summary>
        public FilterString(ConfigurationStringList configurationStringList)
        {
            this.ConfigurationStringList = configurationStringList;
        }
    }
}
