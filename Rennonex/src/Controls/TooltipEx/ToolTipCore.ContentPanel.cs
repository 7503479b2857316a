using System;
using System.Windows.Forms;

namespace Rennonex.Controls.TooltipEx
{
    public partial class ToolTipCore
    {
        private partial class ContentPanel
        {
            /// <summary>
            /// The panel is made a child window of the native tooltip, so it shows inside it.
            /// </summary>
            public ContentPanel(IntPtr toolTipHwnd)
            {
                _toolTipHwnd = toolTipHwnd;
                CreateControl();
            }

            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams createParams = base.CreateParams;
                    createParams.Parent = _toolTipHwnd;
                    return createParams;
                }
            }
        }
    }
}
