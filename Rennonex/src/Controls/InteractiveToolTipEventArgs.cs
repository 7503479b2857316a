/*
 * Event data carrying one IWin32Window, which only the constructor sets and handlers only read.
 */
using System;
using System.Windows.Forms;

namespace Rennonex.Controls;

public class InteractiveToolTipEventArgs : EventArgs
{
    public IWin32Window Window { get; private set; }

    public InteractiveToolTipEventArgs(IWin32Window window)
    {
        Window = window;
    }
}
