/*
 * A dialog asking for a new workgroup name, prefilled with the machine name in lower case. Each
 * text change checks the name against ClusterManagerModel.Instance.ClusterDataModels, and Create
 * is enabled only for a non-empty name not already in use. Create stores the text in workgroupName
 * and closes with DialogResult true; Cancel closes with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obratia.Ico.DataModel;

namespace Obratia.Ico.ClusterAdministration
{
    /// <summary>
    /// Interaction logic for EnterClusterName.xaml
    /// </summary>
    public partial class EnterClusterName : Window
    {
        public string workgroupName;

        public EnterClusterName()
        {
            InitializeComponent();
            clusterNameTextBox.Text = System.Environment.MachineName.ToLower();
        }

        private void createClusterButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            workgroupName = clusterNameTextBox.Text;
            this.Close();

        }

        private void cancelClusterButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void clusterNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the empty string is rejected here, so a name of spaces passes this check.
            if (clusterNameTextBox.Text.Equals(string.Empty))
            {
                createClusterButton.IsEnabled = false;
                errorMessageLabel.Content = "Workgroup name can't be empty";
            }
            else
            {
                bool clusterExists = false;
                foreach(ClusterDataModel pCluster in ClusterManagerModel.Instance.ClusterDataModels)
                {
                    // string.Equals compares ordinally and case-sensitively, so "Cluster1" does
                    // not match an existing "cluster1".
                    if (pCluster.Name.Equals(clusterNameTextBox.Text))
                    {
                        clusterExists = true;
                    }
                }
                if (clusterExists == true)
                {
                    createClusterButton.IsEnabled = false;
                    errorMessageLabel.Content = "This workgroup already exists";
                }
                else
                {
                    createClusterButton.IsEnabled = true;
                    errorMessageLabel.Content = string.Empty;
                }
            }
        }
    }
}
