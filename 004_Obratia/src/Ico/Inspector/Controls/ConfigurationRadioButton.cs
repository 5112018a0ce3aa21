/*
 * A RadioButton subclass that adds no members of its own.
 */
using System.Windows;
using System.Windows.Controls;



namespace Obratia.Ico.Inspector.Controls
{
  public class ConfigurationRadioButton : RadioButton
  {
  }
}
