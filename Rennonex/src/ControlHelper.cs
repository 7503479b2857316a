/*
 * Lets code on any thread read or change basic WinForms control state. Each method checks
 * InvokeRequired and, if needed, calls itself again through a synchronous Invoke. The body
 * therefore runs on the control's own thread, and the caller blocks until it finishes.
 */
using System;
using System.Windows.Forms;

namespace Rennonex {
    public static class ControlHelper {
        public static void SetEnabled(Control control, bool enable) {
            if (control.InvokeRequired) {
                control.Invoke(new Action<Control, bool>(SetEnabled), new object[] { control, enable });
                return;
            }
            control.Enabled = enable;
        }

        public static void SetVisible(Control control, bool visible) {
            if (control.InvokeRequired) {
                control.Invoke(new Action<Control, bool>(SetVisible), new object[] { control, visible });
                return;
            }
            control.Visible = visible;
        }

        public static bool IsEnabled(Control control) {
            if (control.InvokeRequired) {
                return (bool)control.Invoke(new Func<Control, bool>(IsEnabled), new object[] { control });
            }
            return control.Enabled;
        }

        public static void SetText(Control control, string text) {
            if (control.InvokeRequired) {
                control.Invoke(new Action<Control, string>(SetText), new object[] { control, text });
                return;
            }
            control.Text = text;
            // Tag is cleared on every text change made through this method.
            control.Tag = null;
        }

        public static void SetEnabledAndText(Control control, bool enabled, string text) {
            if (control.InvokeRequired) {
                control.Invoke(new Action<Control, bool, string>(SetEnabledAndText), new object[] { control, enabled, text });
                return;
            }
            // Disabling an already disabled control does nothing, so its text, Tag and context
            // menu stay untouched.
            if (!control.Enabled && !enabled) return;
            // Blank or whitespace text keeps the current text, so callers can change only the
            // enabled state.
            if (!string.IsNullOrWhiteSpace(text)) {
                control.Text = text;
            }
            control.Enabled = enabled;
            // The property is read back rather than the argument. In WinForms it also reads false
            // under a disabled parent, so this cleanup can run even when enabled is true.
            if (!control.Enabled) {
                control.Tag = null;
                if (control.ContextMenuStrip != null && control.ContextMenuStrip.Items.Count > 0) {
                    control.ContextMenuStrip.Items.Clear();
                }
            }
        }

        public static void RefreshControl(Control sender, string key) {
            if (sender == null) return;
            if (string.IsNullOrWhiteSpace(key)) return;
            // Only the parent's direct children are searched, so the target must be a sibling of
            // sender, and only the first control matching by Name is refreshed.
            Control[] found = sender.Parent.Controls.Find(key, false);
            if (found.Length == 0) return;
            found[0].Refresh();
        }
    }
}
