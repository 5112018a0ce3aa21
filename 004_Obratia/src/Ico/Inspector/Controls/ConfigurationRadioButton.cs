using System.Windows;
using System.Windows.Controls;

using Obratia.Outrun.Itinerary;
using Obratia.Outrun.Itinerary.Actions;
using Obratia.Outrun.Itinerary.Milestones;
using Obratia.Outrun.Itinerary.Expressions;
using Obratia.Outrun.Itinerary.Disposition;

using Obratia.Ico.Inspector.Events;

namespace Obratia.Ico.Inspector.Controls
{
  /// <summary>
  /// Adds no members to RadioButton; it behaves exactly like the base control.
  /// </summary>
  public class ConfigurationRadioButton : RadioButton
  {
  }
}
