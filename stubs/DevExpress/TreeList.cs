// Plain stand-in of the DevExpress tree list (see README, stubs): a Windows Forms TreeView that shows a list
// bound by key and parent fields, with columns, sorting, focus and selection as the code calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        internal TreeListNode(TreeList tree, object record, TreeListNode parent)
        {
            TreeList = tree;
            Record = record;
            ParentNode = parent;
            Nodes = new TreeListNodes(tree);
        }

        public TreeList TreeList { get; }
        public object Record { get; }
        public TreeListNode ParentNode { get; }
        public TreeListNodes Nodes { get; }
        internal TreeNode View;
        private TreeListNodes Siblings => ParentNode?.Nodes ?? TreeList.Nodes;

        public TreeListNode FirstNode => Nodes.FirstNode;
        public TreeListNode LastNode => Nodes.LastNode;
        public TreeListNode NextNode => Siblings.ElementAtOrDefault(Siblings.IndexOf(this) + 1);
        public TreeListNode PrevNode => Siblings.IndexOf(this) > 0 ? Siblings[Siblings.IndexOf(this) - 1] : null;
        public string GetDisplayText(string fieldName) => Convert.ToString(TreeList.GetValue(Record, fieldName));
    }

    public class TreeListNodes : List<TreeListNode>
    {
        internal TreeListNodes(TreeList tree) { TreeList = tree; }
        public TreeList TreeList { get; }
        public TreeListNode FirstNode => Count > 0 ? this[0] : null;
        public TreeListNode LastNode => Count > 0 ? this[Count - 1] : null;
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowMoveToCustomizationForm { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }

    public class TreeListColumn : Component
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public string FieldName { get; set; }
        public bool Visible { get; set; } = true;
        public int VisibleIndex { get; set; }
        public int Width { get; set; }
        public int SortIndex { get; set; } = -1;
        public SortOrder SortOrder { get; set; }
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
    }

    public class TreeListColumnCollection : List<TreeListColumn> { }
}

namespace DevExpress.XtraTreeList
{
    public enum HitInfoType { None, Cell, Button, Column, Empty }

    public class TreeListHitInfo
    {
        public TreeListNode Node { get; internal set; }
        public HitInfoType HitInfoType { get; internal set; }
    }

    public class GetStateImageEventArgs : EventArgs
    {
        public GetStateImageEventArgs(TreeListNode node) { Node = node; }
        public TreeListNode Node { get; }
        public int NodeImageIndex { get; set; } = -1;
    }
    public delegate void GetStateImageEventHandler(object sender, GetStateImageEventArgs e);

    public class CompareNodeValuesEventArgs : EventArgs
    {
        public TreeListNode Node1 { get; internal set; }
        public TreeListNode Node2 { get; internal set; }
        public TreeListColumn Column { get; internal set; }
        public SortOrder SortOrder { get; internal set; }
        public int Result { get; set; }
    }
    public delegate void CompareNodeValuesEventHandler(object sender, CompareNodeValuesEventArgs e);

    public class TreeListOptionsBehavior { public bool Editable { get; set; } = true; public bool ImmediateEditor { get; set; } }
    public class TreeListOptionsMenu { public bool EnableColumnMenu { get; set; } = true; public bool EnableFooterMenu { get; set; } = true; }
    public class TreeListOptionsSelection { public bool MultiSelect { get; set; } }

    public class TreeListMultiSelection : List<TreeListNode> { }

    /// <summary>Shows DataSource (a list) as a tree: KeyFieldName / ParentFieldName link the records.</summary>
    public class TreeList : Control
    {
        /// <summary>
        /// The stub draws the tree with one Windows Forms TreeView, so each node shows one text,
        /// taken from a single column. DevExpress instead shows a cell for every visible column.
        /// </summary>
        private readonly TreeView _view = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private object _dataSource;
        private int _sortLock;

        public TreeList()
        {
            Controls.Add(_view);
            Nodes = new TreeListNodes(this);
            _view.AfterSelect += (s, e) => FocusedNode = e.Node?.Tag as TreeListNode;
            _view.NodeMouseClick += (s, e) => OnMouseClick(new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, 0));
            _view.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
            _view.KeyUp += (s, e) => OnKeyUp(e);
        }

        public TreeListColumnCollection Columns { get; } = new TreeListColumnCollection();
        public string KeyFieldName { get; set; }
        public string ParentFieldName { get; set; }
        /// <summary>
        /// OptionsBehavior and OptionsMenu are only stored here, because the stub has no cell
        /// editors or column menus. In DevExpress these options switch editing and the menus on or
        /// off.
        /// </summary>
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        /// <summary>
        /// Only an ImageList is kept, and any other image source becomes null. DevExpress also
        /// accepts other sources here, such as an image collection.
        /// </summary>
        public object StateImageList { get => _view.ImageList; set => _view.ImageList = value as ImageList; }
        public TreeListNodes Nodes { get; }
        public TreeListMultiSelection Selection { get; } = new TreeListMultiSelection();
        public override bool Focused => base.Focused || _view.Focused;

        public event GetStateImageEventHandler GetStateImage;
        public event CompareNodeValuesEventHandler CompareNodeValues;

        private TreeListNode _focused;
        public TreeListNode FocusedNode
        {
            get => _focused;
            set
            {
                _focused = value;
                // Selection is reset to the focused node alone, whatever
                // OptionsSelection.MultiSelect says. DevExpress keeps several selected nodes when
                // multi-select is on.
                Selection.Clear();
                if (value != null) Selection.Add(value);
                if (value?.View != null && _view.SelectedNode != value.View) _view.SelectedNode = value.View;
            }
        }

        public object DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource is IBindingList old) old.ListChanged -= OnListChanged;
                _dataSource = value;
                if (_dataSource is IBindingList list) list.ListChanged += OnListChanged;
                RefreshDataSource();
            }
        }

        private void OnListChanged(object sender, ListChangedEventArgs e) => RefreshDataSource();

        public TreeListHitInfo CalcHitInfo(Point point)
        {
            var node = _view.GetNodeAt(point)?.Tag as TreeListNode;
            // Only Cell or Empty is reported, unlike DevExpress, which also reports expand
            // buttons, column headers and other parts of the control.
            return new TreeListHitInfo { Node = node, HitInfoType = node == null ? HitInfoType.Empty : HitInfoType.Cell };
        }

        public void ExpandAll() => _view.ExpandAll();
        public void CollapseAll() => _view.CollapseAll();
        public void BeginSort() => _sortLock++;
        public void EndSort() { if (--_sortLock <= 0) { _sortLock = 0; RefreshDataSource(); } }

        internal object GetValue(object record, string field)
            => record == null || string.IsNullOrEmpty(field) ? null : record.GetType().GetProperty(field)?.GetValue(record);

        public IEnumerable<TreeListNode> AllNodes()
        {
            IEnumerable<TreeListNode> Walk(IEnumerable<TreeListNode> nodes) => nodes.SelectMany(n => new[] { n }.Concat(Walk(n.Nodes)));
            return Walk(Nodes);
        }

        /// <summary>Rebuilds the nodes from the data source, sorted by the columns' sort indexes.</summary>
        public void RefreshDataSource()
        {
            if (_sortLock > 0) return;
            var records = (ListOf(_dataSource) ?? Enumerable.Empty<object>()).ToList();
            var focusedRecord = FocusedNode?.Record;
            Nodes.Clear();
            _view.BeginUpdate();
            _view.Nodes.Clear();
            var keys = new HashSet<object>(records.Select(r => GetValue(r, KeyFieldName)).Where(k => k != null));
            void Build(TreeListNodes nodes, TreeNodeCollection views, TreeListNode parent, object parentKey)
            {
                var children = records.Where(r =>
                {
                    var p = GetValue(r, ParentFieldName);
                    return parentKey == null ? p == null || !keys.Contains(p) : Equals(p, parentKey);
                }).ToList();
                children.Sort((a, b) => Compare(new TreeListNode(this, a, parent), new TreeListNode(this, b, parent)));
                foreach (var record in children)
                {
                    var node = new TreeListNode(this, record, parent);
                    var column = Columns.FirstOrDefault(c => c.Visible && c.FieldName != null && c.OptionsColumn.AllowFocus) ?? Columns.FirstOrDefault();
                    var args = new GetStateImageEventArgs(node);
                    // GetStateImage is raised once per node, when the tree is rebuilt, not each
                    // time a node is painted as in DevExpress. A changed image therefore shows
                    // only after RefreshDataSource.
                    GetStateImage?.Invoke(this, args);
                    node.View = views.Add(node.GetDisplayText(column?.FieldName));
                    node.View.Tag = node;
                    node.View.ImageIndex = node.View.SelectedImageIndex = args.NodeImageIndex;
                    nodes.Add(node);
                    var key = GetValue(record, KeyFieldName);
                    if (key != null) Build(node.Nodes, node.View.Nodes, node, key);
                }
            }
            Build(Nodes, _view.Nodes, null, null);
            _view.EndUpdate();
            FocusedNode = focusedRecord == null ? null : AllNodes().FirstOrDefault(n => ReferenceEquals(n.Record, focusedRecord));
        }

        private int Compare(TreeListNode a, TreeListNode b)
        {
            foreach (var column in Columns.Where(c => c.SortIndex >= 0 && c.SortOrder != SortOrder.None).OrderBy(c => c.SortIndex))
            {
                var args = new CompareNodeValuesEventArgs { Node1 = a, Node2 = b, Column = column, SortOrder = column.SortOrder };
                args.Result = Comparer.Default.Compare(GetValue(a.Record, column.FieldName), GetValue(b.Record, column.FieldName));
                CompareNodeValues?.Invoke(this, args);
                var result = column.SortOrder == SortOrder.Descending ? -args.Result : args.Result;
                if (result != 0) return result;
            }
            return 0;
        }

        private static IEnumerable<object> ListOf(object source)
        {
            switch (source)
            {
                case BindingSource bs: return bs.List.Cast<object>();
                case IListSource ls: return ls.GetList().Cast<object>();
                case IEnumerable e: return e.Cast<object>();
                default: return null;
            }
        }
    }
}
