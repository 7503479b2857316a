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
        public static void ScrollDown(this Panel p, int pos)
        {
            // Setting Parent adds the 1-pixel marker to the panel's controls. Disposing it in the
            // using block removes it again.
            Control c = new Control { Parent = p };
            c.Height = 1;
            // Top is in client coordinates, so the marker sits pos pixels below the visible bottom
            // edge. Scrolling it into view moves the view down by about pos.
            c.Top = p.ClientSize.Height + pos;
            using (c)
            {
                p.ScrollControlIntoView(c);
            }
        }

        /// <summary>
        /// Scrolls up to a specified point in a Panel
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ScrollUp(this Panel p, int pos)
        {
            Control c = new Control();
            c.Parent = p;
            c.Height = 1;
            // A negative pos puts the marker above the visible area, which makes the panel scroll
            // upward by about that amount.
            c.Top = pos;
            using (c)
            {
                p.ScrollControlIntoView(c);
            }
        }
        #endregion Methods 
    }
}
