namespace Rennonex.Controls.TooltipEx;

using System;
using System.Drawing;
using System.Windows.Forms;

internal class TooltipEx : ToolTip
{
    private const int Duration = 4000;

    private readonly Label _owner;

    private readonly ToolTipContent _toolTipContent;

    private readonly ToolTipCore _toolTipCore;

    public TooltipEx(Label owner)
    {
        this.OwnerDraw = false;
        this.Popup += OnToolTipPopup;

        _owner = owner;
        // Losing focus on the label hides any tooltip still showing.
        _owner.LostFocus += OnOwnerLostFocus;

        _toolTipContent = new ToolTipContent();
        _toolTipContent.ToolTipContentReady += OnToolTipContentReady;

        _toolTipCore = new ToolTipCore();
    }

    public void Hide() { _toolTipCore?.Hide(); }

    private void OnToolTipContentReady(int width, int height)
    {
        Point point = GetLocationBySize(width, height);
        _toolTipCore.Show(_toolTipContent, _owner!.Handle, point.X, point.Y, Duration);
    }

    /// <summary>
    /// Get the the screen where the cursor position is
    /// </summary>
    public static Screen GetScreenByCursorPosition(Point cursorPosition) { return Screen.FromPoint(cursorPosition); }

    /// <summary>
    /// Gets the best location to show the tooltip in its size,
    /// which should be put right below cursor if screen space is enough for
    /// tooltip size, put at the other side of cursor position otherwise.
    /// </summary>
    public static Point GetLocationBySize(int width, int height)
    {
        var point = Cursor.Position;

        var screen = GetScreenByCursorPosition(point);

        var location = new Point();

        // Places the tooltip 8 px right of the cursor, or flips it left with a 16 px gap when it
        // would reach the working area's right edge. Example: cursor X 1800, width 200, Right 1920
        // gives 1800 - 16 - 200 = 1584.
        location.X = point.X + 8 + width < screen.WorkingArea.Right
            ? point.X + 8
            : point.X - 16 - width;

        // Places it 18 px below the cursor, or directly above it when the bottom edge is too
        // close.
        location.Y = point.Y + 18 + height < screen.WorkingArea.Bottom
            ? point.Y + 18
            : point.Y - height;

        return location;
    }

    private void OnToolTipPopup(object sender, PopupEventArgs e)
    {
        // The standard popup is always cancelled; the tooltip is shown later by
        // OnToolTipContentReady once the custom content reports its size.
        e.Cancel = true;
        _toolTipCore.Hide();
        if (_owner != null)
        {
            _toolTipContent.InitializeControls(_owner.Text);
        }
    }

    private void OnOwnerLostFocus(object sender, EventArgs e) { _toolTipCore?.Hide(); }
}
