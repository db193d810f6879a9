// Stand-in for the back-office program's common UI (see README, stubs): message boxes, entity listeners,
// the search box, the nomenclature list and editors, tree helpers over the DevExpress stand-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Resto.Data;
using Resto.Framework.Data;

namespace Resto.UI.Common
{
    public static class GuiUtil
    {
        public static void ShowErrorMessage(IWin32Window owner, string message, string caption)
            => Log(caption, message, MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error));

        /// <summary>What a message box said is also written to the console (for runs and tests).</summary>
        private static void Log(string caption, string message, DialogResult result) => Console.Error.WriteLine($"[message] {caption}: {message} -> {result}");

        public static DialogResult ShowYesNoMessageBox(IWin32Window owner, string message)
            => MessageBox.Show(owner, message, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

        public static DialogResult ShowMessageBox(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            => MessageBox.Show(owner, message, caption, buttons, icon, defaultButton);
    }

    public static class EntityEventHelper
    {
        /// <summary>Calls the handler when an entity of type T changes, until the control is disposed.</summary>
        public static void SubscribeEntityListener<T>(Control control, Action<T, EntityEventType> handler)
        {
            (Type, Action<object, EntityEventType>) listener = (typeof(T), (e, t) => handler((T)e, t));
            EntityManager.INSTANCE.Listeners.Add(listener);
            control.Disposed += (s, a) => EntityManager.INSTANCE.Listeners.Remove(listener);
        }
    }

    /// <summary>A search box: typing searches, Enter / Shift+Enter go to the next / previous match.</summary>
    public class RestoSearchControl : UserControl
    {
        private readonly System.Windows.Forms.TextBox _text = new System.Windows.Forms.TextBox { Dock = DockStyle.Fill };

        public RestoSearchControl()
        {
            Controls.Add(_text);
            Height = _text.Height;
            _text.TextChanged += (s, e) => RefreshNavigation();
            _text.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter) return;
                if (e.Shift) Previous(); else Next();
            };
        }

        public string SearchString => _text.Text;
        protected virtual void RefreshNavigation() => SetTextColor(true);
        protected virtual void Previous() { }
        protected virtual void Next() { }
        protected void SetTextColor(bool found) => _text.ForeColor = found ? SystemColors.WindowText : Color.Red;
    }

    /// <summary>Opens the nomenclature editors (here: shows the entity).</summary>
    public class NomenclatureEditorsInstance
    {
        public static NomenclatureEditorsInstance Instance { get; } = new NomenclatureEditorsInstance();
        public void OpenProductEditor(Product product) => MessageBox.Show($"{product.NameLocal} ({product.Num})", "Product");
        public void OpenProductEditor(Guid id) => OpenProductEditor(EntityManager.INSTANCE.Get<Product>(id));
        public void OpenProductGroupEditor(Guid id) => MessageBox.Show(EntityManager.INSTANCE.Get<ProductGroup>(id)?.NameLocal, "Group");
    }
}

namespace Resto.UI.Common.Properties
{
    public static class Resources
    {
        public static string SaveDataCaption => "Save data";
    }
}

namespace Resto.UI.Common.Helpers
{
    public static class ControlHelper
    {
        public static void InvokeIfRequired(this Control control, Action action)
        {
            if (control.InvokeRequired) control.Invoke(action); else action();
        }
    }
}

namespace Resto.UI.Common.ControlExtentions
{
    public static class ContextMenuExtensions
    {
        /// <summary>Shows the menu at the point, moved left so it ends before rightLimit.</summary>
        public static void ShowWithRightLimit(this ContextMenuStrip menu, Control control, Point point, int rightLimit)
            => menu.Show(control, new Point(Math.Min(point.X, Math.Max(0, rightLimit - menu.Width)), point.Y));
    }
}

namespace Resto.UI.Common.Controls.Tree
{
    public static class TreeListExtensions
    {
        public static List<TreeListNode> GetNodeList(this TreeList tree) => tree.AllNodes().ToList();
        public static T GetRecord<T>(this TreeList tree, TreeListNode node) where T : class => node?.Record as T;
        public static T GetFocusedRecord<T>(this TreeList tree) where T : class => tree.FocusedNode?.Record as T;
    }
}

namespace Resto.UI.NomenclatureManagement
{
    /// <summary>The product catalogue as a tree with check boxes; the checked items are the selection.</summary>
    public class NomenclatureControl : UserControl
    {
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = true };
        private bool _disabled;

        public NomenclatureControl() { Controls.Add(_tree); Dock = DockStyle.Fill; }

        public void SetSettings() { }
        public void PopulateColumns() { }

        public void PopulateAllRecords()
        {
            _tree.Nodes.Clear();
            var groups = EntityManager.INSTANCE.GetAllNotDeleted<ProductGroup>();
            var products = EntityManager.INSTANCE.GetAllNotDeleted<Product>();
            void Fill(TreeNodeCollection nodes, Guid? parent)
            {
                foreach (var g in groups.Where(g => g.ParentId == parent))
                    Fill(nodes.Add(g.NameLocal).Also(n => n.Tag = g).Nodes, g.Id);
                foreach (var p in products.Where(p => p.ParentId == parent))
                    nodes.Add(p.NameLocal).Tag = p;
            }
            Fill(_tree.Nodes, null);
        }

        public void UpdateCategorysIncludedInMainMenu() { }
        public void LoadExpandedNodes() => _tree.ExpandAll();
        public void SubscribeEntityListeners() { }
        public void SubscribeToCacheUpdateAndUpdate() => PopulateAllRecords();
        public void SubScribeToTreeGridUpdate() { }
        /// <summary>Turns the catalogue's own editing off; items can still be checked.</summary>
        public void Disable() { _disabled = true; }

        public List<ProductTreeEntity> GetSelectedProductsAndGroups()
        {
            var result = new List<ProductTreeEntity>();
            void Walk(TreeNodeCollection nodes)
            {
                foreach (TreeNode n in nodes)
                {
                    if (n.Checked) result.Add((ProductTreeEntity)n.Tag);
                    Walk(n.Nodes);
                }
            }
            Walk(_tree.Nodes);
            return result;
        }

        public void ClearSelection()
        {
            void Walk(TreeNodeCollection nodes) { foreach (TreeNode n in nodes) { n.Checked = false; Walk(n.Nodes); } }
            Walk(_tree.Nodes);
        }
    }

    internal static class Ext
    {
        public static T Also<T>(this T value, Action<T> action) { action(value); return value; }
    }
}

namespace Resto.UI.Common
{
    /// <summary>A controller of an external hierarchy (menu) editor.</summary>
    public interface IExternalHierarchyEditorController { }
}
