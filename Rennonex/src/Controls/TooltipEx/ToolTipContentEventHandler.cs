namespace Rennonex.Controls.TooltipEx
{
    /// <summary>Reports the size the tooltip content needs.</summary>
    public delegate void ToolTipContentEventHandler(int width, int height);
}
