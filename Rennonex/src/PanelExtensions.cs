using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Rennonex
{
    public static class PanelExtensions
    {
        #region Methods (2) 

        // Public Methods (2) 

        /// <summary>
        /// Scrolls down to a specified point in a Panel
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ScrollDown(this Panel panel, int pos)
        {
            // Setting Parent adds the 1-pixel marker to the panel's controls. Disposing it in the
            // using block removes it again.
            Control marker = new Control { Parent = panel };
            marker.Height = 1;
            // Top is in client coordinates, so the marker sits pos pixels below the visible bottom
            // edge. Scrolling it into view moves the view down by about pos.
            marker.Top = panel.ClientSize.Height + pos;
            using (marker)
            {
                panel.ScrollControlIntoView(marker);
            }
        }

        /// <summary>
        /// Scrolls up to a specified point in a Panel
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ScrollUp(this Panel panel, int pos)
        {
            Control marker = new Control();
            marker.Parent = panel;
            marker.Height = 1;
            // A negative pos puts the marker above the visible area, which makes the panel scroll
            // upward by about that amount.
            marker.Top = pos;
            using (marker)
            {
                panel.ScrollControlIntoView(marker);
            }
        }
        #endregion Methods 
    }
}
