// Stand-in for ObjectListView's BrightIdeasSoftware.TreeListView and OLVColumn: a plain ListView showing root rows and expanded children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);

    public class OLVColumn : ColumnHeader
    {
        public string AspectName { get; set; }
        public AspectGetterDelegate AspectGetter { get; set; }

        public OLVColumn(string title, string aspectName) { Text = title; AspectName = aspectName; }

        /// <summary>AspectGetter wins; else AspectName is read as a (dotted) property path.</summary>
        public string GetStringValue(object rowObject)
        {
            object value = rowObject;
            if (AspectGetter != null)
                value = AspectGetter(rowObject);
            else if (!string.IsNullOrEmpty(AspectName))
                foreach (var name in AspectName.Split('.'))
                    value = value?.GetType().GetProperty(name)?.GetValue(value, null);
            return Convert.ToString(value);
        }
    }

    public class TreeListView : ListView
    {
        public delegate bool CanExpandGetterDelegate(object model);
        public delegate IEnumerable ChildrenGetterDelegate(object model);

        private readonly List<object> _roots = new List<object>();
        private readonly HashSet<object> _expanded = new HashSet<object>();
        private readonly HashSet<INotifyPropertyChanged> _watched = new HashSet<INotifyPropertyChanged>();

        public CanExpandGetterDelegate CanExpandGetter { get; set; }
        public ChildrenGetterDelegate ChildrenGetter { get; set; }

        public TreeListView()
        {
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
        }

        public IList SelectedObjects => SelectedItems.Cast<ListViewItem>().Select(item => item.Tag).ToList();

        public void AddObject(object model)
        {
            if (RunOnUi(() => AddObject(model))) return;
            _roots.Add(model);
            BuildList();
        }

        public void RemoveObject(object model)
        {
            if (RunOnUi(() => RemoveObject(model))) return;
            _roots.Remove(model);
            _expanded.Remove(model);
            BuildList();
        }

        private bool CanExpand(object model) => CanExpandGetter != null && CanExpandGetter(model);
        private bool IsExpanded(object model) => _expanded.Contains(model);

        /// <summary>
        /// Private here, while the library's Expand and Collapse are public.
        /// </summary>
        private void Expand(object model)
        {
            if (RunOnUi(() => Expand(model))) return;
            if (CanExpand(model) && _expanded.Add(model)) BuildList();
        }

        private void Collapse(object model)
        {
            if (RunOnUi(() => Collapse(model))) return;
            if (_expanded.Remove(model)) BuildList();
        }

        private void RedrawRow(object model)
        {
            if (RunOnUi(() => RedrawRow(model))) return;
            foreach (ListViewItem item in Items)
                if (ReferenceEquals(item.Tag, model))
                    FillItem(item, model, item.IndentCount);
        }

        /// <summary>Rebuilds every row from the roots, keeping the selection.</summary>
        public void BuildList()
        {
            if (RunOnUi(BuildList)) return;
            var selected = SelectedObjects;
            foreach (var watched in _watched) watched.PropertyChanged -= OnModelPropertyChanged;
            _watched.Clear();

            BeginUpdate();
            Items.Clear();
            foreach (var root in _roots)
            {
                AddRow(root, 0, selected);
                // Only one level of children is shown, while the library's TreeListView nests to
                // any depth.
                if (_expanded.Contains(root) && ChildrenGetter?.Invoke(root) is IEnumerable children)
                    foreach (var child in children.Cast<object>().ToList())
                        AddRow(child, 1, selected);
            }
            EndUpdate();
        }

        private void AddRow(object model, int level, IList selected)
        {
            var item = new ListViewItem { Tag = model };
            FillItem(item, model, level);
            item.Selected = selected.Contains(model);
            Items.Add(item);
            // Every notifying model is watched, while the library listens only when
            // UseNotifyPropertyChanged is set.
            if (model is INotifyPropertyChanged notifying && _watched.Add(notifying))
                notifying.PropertyChanged += OnModelPropertyChanged;
        }

        private void FillItem(ListViewItem item, object model, int level)
        {
            item.IndentCount = level;
            var texts = Columns.Count == 0
                ? new[] { Convert.ToString(model) }
                : Columns.Cast<ColumnHeader>().Select(c => c is OLVColumn olv ? olv.GetStringValue(model) : string.Empty).ToArray();
            // Text marks stand in for the expand glyphs the library draws.
            texts[0] = (level > 0 ? "      " : CanExpand(model) ? (_expanded.Contains(model) ? "[-] " : "[+] ") : "") + texts[0];
            item.SubItems.Clear();
            item.Text = texts[0];
            for (int i = 1; i < texts.Length; i++) item.SubItems.Add(texts[i]);
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) => RedrawRow(sender);

        /// <summary>A click on the [+]/[-] mark, or Right/Left arrow, expands or collapses a parent row.</summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            var item = GetItemAt(e.X, e.Y);
            if (item != null && item.IndentCount == 0 && CanExpand(item.Tag) && e.X - item.Bounds.Left < 30)
                ToggleExpansion(item.Tag);
            base.OnMouseClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var model = SelectedItems.Count > 0 ? SelectedItems[0].Tag : null;
            if (model != null && e.KeyCode == Keys.Right) Expand(model);
            if (model != null && e.KeyCode == Keys.Left) Collapse(model);
            base.OnKeyDown(e);
        }

        private void ToggleExpansion(object model)
        {
            if (IsExpanded(model)) Collapse(model); else Expand(model);
        }

        /// <summary>Models change on worker threads, so calls from there are posted to the control's thread.</summary>
        private bool RunOnUi(Action action)
        {
            if (!InvokeRequired) return false;
            if (!IsDisposed) BeginInvoke(action);
            return true;
        }
    }
}
