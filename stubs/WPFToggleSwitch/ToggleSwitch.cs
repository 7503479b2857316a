// Stand-in for the WPFToggleSwitch library's ToggleSwitch: a two-state ToggleButton that reads On/Off.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace WPFToggleSwitch
{
    public class ToggleSwitch : ToggleButton
    {
        public ToggleSwitch()
        {
            MinWidth = 50;
            Content = "Off";
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            Content = "On";
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            Content = "Off";
            base.OnUnchecked(e);
        }
    }
}
