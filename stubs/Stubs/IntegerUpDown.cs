// Stand-in for Xceed WPF Toolkit's IntegerUpDown: a TextBox holding an int?, stepped with the Up/Down keys.
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        /// <summary>Null when the box is empty or holds no number.</summary>
        public int? Value
        {
            get => int.TryParse(Text, out var value) ? value : (int?)null;
            set => Text = value?.ToString() ?? string.Empty;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !int.TryParse(e.Text, out _);
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value = (Value ?? 0) + (e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
