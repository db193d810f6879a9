/*
 * Implements a DevExpress user control for editing a kiosk menu tree. The upper tree list shows
 * the controller model's TreeItems, and the lower nomenclature panel supplies the products and
 * groups to add. The constructor creates the controller and wires the bindings, and LoadData must
 * run after it to fill the nomenclature panel, subscribe to product and group updates and load the
 * model. Most button and tree events hand off to the controller, while the control keeps tree rows
 * in step with external entity updates and can export the tree as a JSON file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Get.KioskData.Menu;
using ObriRel.Back.Kiosk.Data;
using ObriRel.Back.Kiosk.Properties;
using Newtonsoft.Json;
using Resto.Data;
using Resto.Framework.Data;
using Resto.UI.Common;
using Resto.UI.Common.ControlExtentions;
using Resto.UI.Common.Controls.Tree;
using Resto.UI.NomenclatureManagement;

namespace ObriRel.Back.Kiosk
{
    public class SSTMenuEditor : DevExpress.XtraEditors.XtraUserControl
    {
        private DevExpress.XtraEditors.SimpleButton btnOrderUp;
        private DevExpress.XtraEditors.SimpleButton btnOrderDown;
        
        /// <summary>
        /// Created with this control as its argument; its Model backs bindingSource and, through
        /// the TreeItems member, the tree list.
        /// </summary>
        private readonly SSTMenuController controller;
        private readonly NomenclatureControl nomenclatureControl;

        public SSTMenuEditor()
        {
            InitializeComponent();

            // In design mode the method stops here, so controller and nomenclatureControl stay
            // null; the runtime handlers assume this did not happen.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;
            controller = new SSTMenuController(this);

            // InitializeComponent leaves the search control's tree unset, so it is attached here.
            searchControl.TreeList = treeListExternalHierarchy;

            // The nomenclature control is built in code rather than by the designer and fills
            // panelNomenclature.
            nomenclatureControl = new NomenclatureControl {Parent = panelNomenclature};
            panelNomenclature.Controls.Add(nomenclatureControl);
            nomenclatureControl.Dock = DockStyle.Fill;
            
            // Both save buttons are enabled only while the model's IsChanged is true, and they
            // update as soon as that property changes.
            btnSave.DataBindings.Add(@"Enabled", bindingSource, @"IsChanged", true,
                DataSourceUpdateMode.OnPropertyChanged);
            btnSaveAndClose.DataBindings.Add(@"Enabled", bindingSource, @"IsChanged", true,
                DataSourceUpdateMode.OnPropertyChanged);
            // This is assigned last, after the bindings exist; bindingSourceTreeItems reads the
            // TreeItems member of this source, so the tree fills from the model.
            bindingSource.DataSource = controller.Model;
        }

        /// <summary>
        /// Runs only after construction. It sets up the nomenclature control (settings and columns
        /// before records, then listeners) and leaves it disabled. It then subscribes to Product
        /// and ProductGroup changes, loads the model, and shows the last revision as day-month-year
        /// hours:minutes.seconds, or " null " when there is none.
        /// </summary>
        public void LoadData()
        {
            nomenclatureControl.SetSettings();
            nomenclatureControl.PopulateColumns();
            nomenclatureControl.PopulateAllRecords();
            nomenclatureControl.UpdateCategorysIncludedInMainMenu();
            nomenclatureControl.LoadExpandedNodes();
            nomenclatureControl.SubscribeEntityListeners();
            nomenclatureControl.SubscribeToCacheUpdateAndUpdate();
            nomenclatureControl.SubScribeToTreeGridUpdate();
            nomenclatureControl.Disable();
            EntityEventHelper.SubscribeEntityListener<Product>(this, OnChangingProduct);
            EntityEventHelper.SubscribeEntityListener<ProductGroup>(this, OnChangingProductGroup);
            controller.LoadData();
            lastRevisionDate.Text = controller.Model.LastRevision != null ? controller.Model.LastRevision.Value.ToString("dd-MM-yyyy HH:mm.ss") : " null ";
        }

        /// <summary>
        /// Handles only UPDATE events. For every product row whose Id equals the changed product's
        /// Id, it copies the parent and the names. FullName falls back to NameLocal when the
        /// product's FullName is null or empty.
        /// </summary>
        private void OnChangingProduct(Product product, EntityEventType eventType)
        {
            if (eventType != EntityEventType.UPDATE) return;
            // List change notifications are switched off during the loop so that each field write
            // does not refresh the tree; ResetBindings below then refreshes it once.
            controller.Model.TreeItems.RaiseListChangedEvents = false;
            foreach (var treeItem in treeListExternalHierarchy.GetNodeList()
                .Select(GetTreeProductsByNode).ToList()
                .Where(treeItem => treeItem != null)
                .Where(treeItem => treeItem.Id == product.Id))
            {
                treeItem.FullName = string.IsNullOrEmpty(product.FullName)
                    ? product.NameLocal
                    : product.FullName;
                treeItem.ParentId = product.ParentId;
                treeItem.ProductName = product.NameLocal;
            }

            controller.Model.TreeItems.RaiseListChangedEvents = true;
            controller.Model.TreeItems.ResetBindings();
            // Marking the model changed enables both save buttons through the IsChanged binding.
            controller.Model.IsChanged = true;
        }
        
        /// <summary>
        /// Same pattern as OnChangingProduct for group rows, except that both FullName and
        /// ProductName take the group's NameLocal.
        /// </summary>
        private void OnChangingProductGroup(ProductGroup group, EntityEventType eventType)
        {
            if (eventType != EntityEventType.UPDATE) return;
            controller.Model.TreeItems.RaiseListChangedEvents = false;
            foreach (var treeItem in treeListExternalHierarchy.GetNodeList()
                .Select(GetTreeGroupByNode).ToList()
                .Where(treeItem => treeItem != null)
                .Where(treeItem => treeItem.Id == group.Id))
            {
                treeItem.FullName = group.NameLocal;
                treeItem.ParentId = group.ParentId;
                treeItem.ProductName = group.NameLocal;
            }
            controller.Model.TreeItems.RaiseListChangedEvents = true;
            controller.Model.TreeItems.ResetBindings();
            controller.Model.IsChanged = true;
        }
        
        private void btnAddSelectedProducts_Click(object sender, EventArgs e)
        {
            // The nomenclature selection is cleared only when the controller reports that the add
            // succeeded; otherwise it stays for another try.
            if (!controller.AddSelectedProductsAndGroups(nomenclatureControl.GetSelectedProductsAndGroups()))
                return;
            nomenclatureControl.ClearSelection();
        }

        private IList<ExternalHierarchyTreeItem> GetSelectedTreeItems()
        {
            return treeListExternalHierarchy.Selection
                .Select(GetTreeItemByNode)
                .ToList();
        }
        
        private void treeListExternalHierarchy_GetStateImage(object sender, DevExpress.XtraTreeList.GetStateImageEventArgs e)
        {
            var item = GetTreeItemByNode(e.Node);
            if (item == null) return;
            // Index 1 is the "folder.png" entry of imageListTree and index 0 is "dish.png", so
            // groups get the folder icon and everything else the dish icon.
            e.NodeImageIndex = item is ExternalHierarchyTreeItemGroup ? 1 : 0;
        }

        private ExternalHierarchyTreeItem GetTreeItemByNode(DevExpress.XtraTreeList.Nodes.TreeListNode node)
        {
            return treeListExternalHierarchy.GetRecord<ExternalHierarchyTreeItem>(node);
        }

        private ExternalHierarchyTreeItemProduct GetTreeProductsByNode(DevExpress.XtraTreeList.Nodes.TreeListNode node)
        {
            return treeListExternalHierarchy.GetRecord<ExternalHierarchyTreeItemProduct>(node);
        }
        
        private ExternalHierarchyTreeItemGroup GetTreeGroupByNode(DevExpress.XtraTreeList.Nodes.TreeListNode node)
        {
            return treeListExternalHierarchy.GetRecord<ExternalHierarchyTreeItemGroup>(node);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            controller.DeleteSelectedItems(GetSelectedTreeItems());
        }

        private void barButtonItemExpand_ItemClick(object sender, ItemClickEventArgs e)
        {
            treeListExternalHierarchy.ExpandAll();
        }

        private void barButtonItemCollapse_ItemClick(object sender, ItemClickEventArgs e)
        {
            treeListExternalHierarchy.CollapseAll();
        }

        public bool TryClose()
        {
            return controller.CanClose();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Passing false saves without closing; the revision label is then refreshed because
            // saving may change LastRevision.
            controller.SaveData(false);
            lastRevisionDate.Text = controller.Model.LastRevision != null ? controller.Model.LastRevision.Value.ToString("dd-MM-yyyy HH:mm.ss") : " null ";
        }

        private void btnExportMenu_Click(object sender, EventArgs e)
        {
            // ExternalHierarchy.Items is rebuilt from scratch from the model on every export, so
            // earlier exports do not leave items behind. This happens before the dialog, so
            // cancelling still leaves the rebuilt list.
            controller.ExternalHierarchy.Items.Clear();
            foreach (var treeItem in controller.Model.TreeItems)
            {
                controller.ExternalHierarchy.Items.Add(controller.ExternalHierarchyTreeItemToMenuItem(treeItem));
            }

            var menuconfig = new SettingsMenu(controller.SortByOrders(controller.ExternalHierarchy));

            var browser = new SaveFileDialog {FileName = @"menuSchema", Filter = @"JSON File (*.json)|*.json"};
            if (browser.ShowDialog() != DialogResult.OK) return;
            var output = JsonConvert.SerializeObject(menuconfig, Formatting.Indented);
            // The stream only makes sure the file exists and is closed at once. File.WriteAllText
            // then replaces the whole file's content by name.
            using (var fileStream = new FileStream(browser.FileName, FileMode.OpenOrCreate))
            {
                fileStream.Close();
                File.WriteAllText(fileStream.Name, output);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            controller.CloseWithoutSave();
        }

        private void btnSaveAndClose_Click(object sender, EventArgs e)
        {
            controller.SaveData(true);
        }

        /// <summary>
        /// Mixed pairs always put groups above products, whatever the sort direction. Pairs of the
        /// same type leave e.Result untouched, so the default column comparison applies. For a
        /// group against a product in descending order, the result is 1, and once the tree reverses
        /// it the group still comes first.
        /// </summary>
        private void treeListExternalHierarchy_CompareNodeValues(object sender,
            DevExpress.XtraTreeList.CompareNodeValuesEventArgs e)
        {
            ExternalHierarchyTreeItem item1 = GetTreeItemByNode(e.Node1);
            ExternalHierarchyTreeItem item2 = GetTreeItemByNode(e.Node2);
            if (item1.GetType() == item2.GetType())
                return;
            e.Result = e.SortOrder == SortOrder.Ascending // revert result if need
                ? item1 is ExternalHierarchyTreeItemGroup ? -1 : 1
                : item1 is ExternalHierarchyTreeItemGroup ? 1 : -1;
        }

        /// <summary>
        /// Only a left double-click while the tree has focus, on a node that maps to an item, is
        /// passed to the controller for editing.
        /// </summary>
        private void treeListExternalHierarchy_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (!treeListExternalHierarchy.Focused || e.Button != MouseButtons.Left)
                return;

            var focusedItem = GetTreeItemByNode(treeListExternalHierarchy.FocusedNode);
            if (focusedItem == null) return;

            controller.EditNode(focusedItem);
        }

        private void treeListExternalHierarchy_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete) return;
            controller.DeleteSelectedItems(GetSelectedTreeItems());
        }

        /// <summary>
        /// A right-click on a cell first focuses that node. The context menu appears only for
        /// product rows, placed 6 px right of the pointer and one menu height plus 3 px below it,
        /// limited to this control's width.
        /// </summary>
        private void treeListExternalHierarchy_MouseClick(object sender, MouseEventArgs e)
        {
            var hitInfo = treeListExternalHierarchy.CalcHitInfo(e.Location);
            var node = hitInfo.Node;
            if (e.Button != MouseButtons.Right ||
                hitInfo.HitInfoType != DevExpress.XtraTreeList.HitInfoType.Cell ||
                node == null) return;
            treeListExternalHierarchy.FocusedNode = node;
            if (treeListExternalHierarchy.GetRecord<ExternalHierarchyTreeItemProduct>(node) == null) return;
            contextMenu.ShowWithRightLimit(this, new Point(e.Location.X + 6, e.Location.Y + contextMenu.Height + 3),
                Width);
        }

        /// <summary>
        /// Opens the product editor for the focused row's Product; it does nothing when the focused
        /// row is not a product.
        /// </summary>
        private void toolStripMenuItemNavigateToNomenclature_Click(object sender, EventArgs e)
        {
            var focusedItem = treeListExternalHierarchy.GetFocusedRecord<ExternalHierarchyTreeItemProduct>();

            if (focusedItem == null) return;
            NomenclatureEditorsInstance.Instance.OpenProductEditor(focusedItem.Product);
        }

        /// <summary>
        /// Only the first selected item is moved. Sorting is then reset to the Order column, and
        /// the data source is refreshed so the new order shows.
        /// </summary>
        private void btnOrderDown_Click(object sender, EventArgs e)
        {
            controller.MoveNodeDown(GetSelectedTreeItem());
            ResetSorting();
            treeListExternalHierarchy.RefreshDataSource();
        }
        
       //после перемещения нод, зачастую форма ломается, для этого должу был добавлен метод, который сбрасывает сортировку до первоначальной
       private void ResetSorting()
        {
            // When Order is already the primary sort key, nothing changes. Otherwise both keys are
            // set between BeginSort and EndSort, so the tree re-sorts once by Order and then by
            // Name, both ascending.
            if(clmnOrder.SortIndex==0)
                return;
            treeListExternalHierarchy.BeginSort();
            clmnOrder.SortIndex = 0;
            clmnOrder.SortOrder = SortOrder.Ascending;
            clmnName.SortIndex = 1;
            clmnName.SortOrder = SortOrder.Ascending;
            treeListExternalHierarchy.EndSort();

        }

        private void btnOrderUp_Click(object sender, EventArgs e)
        {
            controller.MoveNodeUp(GetSelectedTreeItem());
            ResetSorting();
            treeListExternalHierarchy.RefreshDataSource();
        }

        /// <summary>
        /// Returns the item behind the first node in Selection, or null when nothing is selected;
        /// the move handlers pass that null straight to the controller.
        /// </summary>
        private ExternalHierarchyTreeItem GetSelectedTreeItem()
        {
            ExternalHierarchyTreeItem treeItem = null;
            if (treeListExternalHierarchy.Selection.Count > 0)
                treeItem = GetTreeItemByNode(treeListExternalHierarchy.Selection.Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>().First());
            return treeItem;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Among the designer settings, KeyFieldName "Id" and ParentFieldName "ParentId" turn the
        /// flat TreeItems list into a hierarchy. MultiSelect is what lets the delete paths act on
        /// several rows at once.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(SSTMenuEditor));
            this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
            this.layoutControlTop = new DevExpress.XtraLayout.LayoutControl();
            this.buttonActions = new DevExpress.XtraEditors.DropDownButton();
            this.popupMenuActions = new DevExpress.XtraBars.PopupMenu();
            this.barButtonItemExpand = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItemCollapse = new DevExpress.XtraBars.BarButtonItem();
            this.barManager = new DevExpress.XtraBars.BarManager();
            this.groupControlUploadMenu = new DevExpress.XtraEditors.GroupControl();
            this.treeListExternalHierarchy = new DevExpress.XtraTreeList.TreeList();
            this.clmnOrder = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.clmnName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.clmnProduct = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.bindingSourceTreeItems = new System.Windows.Forms.BindingSource();
            this.bindingSource = new System.Windows.Forms.BindingSource();
            this.imageListTree = new System.Windows.Forms.ImageList();
            this.btnExport = new DevExpress.XtraEditors.SimpleButton();
            this.searchControl = new ObriRel.Back.Kiosk.ExternalHierarchyEditorSearchControl();
            this.btnDelete = new DevExpress.XtraEditors.SimpleButton();
            this.lastRevision = new DevExpress.XtraEditors.LabelControl();
            this.lastRevisionDate = new DevExpress.XtraEditors.LabelControl();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem6 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem7 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem8 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem9 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem11 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlBottom = new DevExpress.XtraLayout.LayoutControl();
            this.groupControlNomenclature = new DevExpress.XtraEditors.GroupControl();
            this.panelNomenclature = new DevExpress.XtraEditors.PanelControl();
            this.btnAddSelectedProducts = new DevExpress.XtraEditors.SimpleButton();
            this.btnSaveAndClose = new DevExpress.XtraEditors.SimpleButton();
            this.buttonForceUpload = new DevExpress.XtraEditors.SimpleButton();
            this.btnClose = new DevExpress.XtraEditors.SimpleButton();
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            this.btnOrderDown = new DevExpress.XtraEditors.SimpleButton();
            this.btnOrderUp = new DevExpress.XtraEditors.SimpleButton();
            this.layoutControlGroupBottom = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItemBtnSave = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemNomenclature = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemBtnClose = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemBtnSaveAndClose = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip();
            this.toolStripMenuItemNavigateToNomenclature = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
            this.splitContainerControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlTop)).BeginInit();
            this.layoutControlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuActions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlUploadMenu)).BeginInit();
            this.groupControlUploadMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeListExternalHierarchy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceTreeItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlBottom)).BeginInit();
            this.layoutControlBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlNomenclature)).BeginInit();
            this.groupControlNomenclature.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelNomenclature)).BeginInit();
            this.panelNomenclature.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupBottom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemBtnSave)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemNomenclature)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemBtnClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemBtnSaveAndClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerControl
            // 
            this.splitContainerControl.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel1;
            resources.ApplyResources(this.splitContainerControl, "splitContainerControl");
            this.splitContainerControl.Horizontal = false;
            this.splitContainerControl.Name = "splitContainerControl";
            // 
            // splitContainerControl.Panel1
            // 
            this.splitContainerControl.Panel1.Controls.Add(this.layoutControlTop);
            resources.ApplyResources(this.splitContainerControl.Panel1, "splitContainerControl.Panel1");
            // 
            // splitContainerControl.Panel2
            // 
            this.splitContainerControl.Panel2.Controls.Add(this.layoutControlBottom);
            resources.ApplyResources(this.splitContainerControl.Panel2, "splitContainerControl.Panel2");
            this.splitContainerControl.SplitterPosition = 426;
            // 
            // layoutControlTop
            // 
            this.layoutControlTop.AllowCustomization = false;
            this.layoutControlTop.Controls.Add(this.buttonActions);
            this.layoutControlTop.Controls.Add(this.groupControlUploadMenu);
            this.layoutControlTop.Controls.Add(this.btnExport);
            this.layoutControlTop.Controls.Add(this.searchControl);
            this.layoutControlTop.Controls.Add(this.btnDelete);
            this.layoutControlTop.Controls.Add(this.btnOrderDown);
            this.layoutControlTop.Controls.Add(this.btnOrderUp);
            resources.ApplyResources(this.layoutControlTop, "layoutControlTop");
            this.layoutControlTop.Name = "layoutControlTop";
            this.layoutControlTop.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(997, 221, 250, 350);
            this.layoutControlTop.OptionsView.UseDefaultDragAndDropRendering = false;
            this.layoutControlTop.Root = this.layoutControlGroup1;
            // 
            // buttonActions
            // 
            this.buttonActions.DropDownArrowStyle = DevExpress.XtraEditors.DropDownArrowStyle.Show;
            this.buttonActions.DropDownControl = this.popupMenuActions;
            resources.ApplyResources(this.buttonActions, "buttonActions");
            this.buttonActions.MenuManager = this.barManager;
            this.buttonActions.Name = "buttonActions";
            this.buttonActions.StyleController = this.layoutControlTop;
            // 
            // popupMenuActions
            // 
            this.popupMenuActions.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemExpand),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItemCollapse)});
            this.popupMenuActions.Manager = this.barManager;
            this.popupMenuActions.Name = "popupMenuActions";
            // 
            // barButtonItemExpand
            // 
            resources.ApplyResources(this.barButtonItemExpand, "barButtonItemExpand");
            this.barButtonItemExpand.Id = 0;
            this.barButtonItemExpand.Name = "barButtonItemExpand";
            this.barButtonItemExpand.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemExpand_ItemClick);
            // 
            // barButtonItemCollapse
            // 
            resources.ApplyResources(this.barButtonItemCollapse, "barButtonItemCollapse");
            this.barButtonItemCollapse.Id = 1;
            this.barButtonItemCollapse.Name = "barButtonItemCollapse";
            this.barButtonItemCollapse.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonItemCollapse_ItemClick);
            // 
            // barManager
            // 
            this.barManager.DockingEnabled = false;
            this.barManager.Form = this;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barButtonItemExpand,
            this.barButtonItemCollapse});
            this.barManager.MaxItemId = 2;
            // 
            // groupControlUploadMenu
            // 
            this.groupControlUploadMenu.Appearance.BorderColor = ((System.Drawing.Color)(resources.GetObject("groupControlUploadMenu.Appearance.BorderColor")));
            this.groupControlUploadMenu.Appearance.Options.UseBorderColor = true;
            this.groupControlUploadMenu.AppearanceCaption.BorderColor = ((System.Drawing.Color)(resources.GetObject("groupControlUploadMenu.AppearanceCaption.BorderColor")));
            this.groupControlUploadMenu.AppearanceCaption.Options.UseBorderColor = true;
            this.groupControlUploadMenu.Controls.Add(this.treeListExternalHierarchy);
            resources.ApplyResources(this.groupControlUploadMenu, "groupControlUploadMenu");
            this.groupControlUploadMenu.Name = "groupControlUploadMenu";
            // 
            // treeListExternalHierarchy
            // 
            this.treeListExternalHierarchy.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.clmnOrder,
            this.clmnName,
            this.clmnProduct});
            this.treeListExternalHierarchy.DataSource = this.bindingSourceTreeItems;
            resources.ApplyResources(this.treeListExternalHierarchy, "treeListExternalHierarchy");
            this.treeListExternalHierarchy.KeyFieldName = "Id";
            this.treeListExternalHierarchy.Name = "treeListExternalHierarchy";
            this.treeListExternalHierarchy.OptionsBehavior.Editable = false;
            this.treeListExternalHierarchy.OptionsBehavior.ImmediateEditor = false;
            this.treeListExternalHierarchy.OptionsMenu.EnableColumnMenu = false;
            this.treeListExternalHierarchy.OptionsMenu.EnableFooterMenu = false;
            this.treeListExternalHierarchy.OptionsSelection.MultiSelect = true;
            this.treeListExternalHierarchy.ParentFieldName = "ParentId";
            this.treeListExternalHierarchy.StateImageList = this.imageListTree;
            this.treeListExternalHierarchy.GetStateImage += new DevExpress.XtraTreeList.GetStateImageEventHandler(this.treeListExternalHierarchy_GetStateImage);
            this.treeListExternalHierarchy.CompareNodeValues += new DevExpress.XtraTreeList.CompareNodeValuesEventHandler(this.treeListExternalHierarchy_CompareNodeValues);
            this.treeListExternalHierarchy.MouseClick += new System.Windows.Forms.MouseEventHandler(this.treeListExternalHierarchy_MouseClick);
            this.treeListExternalHierarchy.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeListExternalHierarchy_MouseDoubleClick);
            this.treeListExternalHierarchy.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeListExternalHierarchy_KeyUp);
            // 
            // clmnOrder
            // 
            resources.ApplyResources(this.clmnOrder, "clmnOrder");
            this.clmnOrder.FieldName = "Order";
            this.clmnOrder.Name = "clmnOrder";
            this.clmnOrder.OptionsColumn.AllowEdit = false;
            this.clmnOrder.OptionsColumn.AllowFocus = false;
            this.clmnOrder.OptionsColumn.AllowMove = false;
            this.clmnOrder.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.clmnOrder.OptionsColumn.AllowSort = false;
            // 
            // clmnName
            // 
            resources.ApplyResources(this.clmnName, "clmnName");
            this.clmnName.FieldName = "FullName";
            this.clmnName.Name = "clmnName";
            this.clmnName.OptionsColumn.AllowEdit = false;
            this.clmnName.OptionsColumn.AllowFocus = false;
            this.clmnName.OptionsColumn.AllowMove = false;
            this.clmnName.OptionsColumn.AllowMoveToCustomizationForm = false;
            // 
            // clmnProduct
            // 
            resources.ApplyResources(this.clmnProduct, "clmnProduct");
            this.clmnProduct.FieldName = "ProductName";
            this.clmnProduct.Name = "clmnProduct";
            this.clmnProduct.OptionsColumn.AllowEdit = false;
            this.clmnProduct.OptionsColumn.AllowFocus = false;
            this.clmnProduct.OptionsColumn.AllowMove = false;
            this.clmnProduct.OptionsColumn.AllowMoveToCustomizationForm = false;
            // 
            // bindingSourceTreeItems
            // 
            this.bindingSourceTreeItems.DataMember = "TreeItems";
            this.bindingSourceTreeItems.DataSource = this.bindingSource;
            // 
            // bindingSource
            // 
            this.bindingSource.DataSource = typeof(ObriRel.Back.Kiosk.Data.ExternalHierarchyEditorModel);
            // 
            // imageListTree
            // 
            this.imageListTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTree.ImageStream")));
            this.imageListTree.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTree.Images.SetKeyName(0, "dish.png");
            this.imageListTree.Images.SetKeyName(1, "folder.png");
            // 
            // btnExport
            // 
            resources.ApplyResources(this.btnExport, "btnExportMenu");
            this.btnExport.Name = "btnExportMenu";
            this.btnExport.Text = "Menu2File";
            this.btnExport.Click += new System.EventHandler(this.btnExportMenu_Click);
            // 
            // searchControl
            // 
            resources.ApplyResources(this.searchControl, "searchControl");
            this.searchControl.Name = "searchControl";
            this.searchControl.TreeList = null;
            // 
            // btnOrderDown
            // 
            this.btnOrderDown.Image = ObriRel.Back.Kiosk.Properties.Resources.Down;
            this.btnOrderDown.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            resources.ApplyResources(this.btnOrderDown, "btnOrderDown");
            this.btnOrderDown.Name = "btnOrderDown";
            this.btnOrderDown.StyleController = this.layoutControlTop;
            this.btnOrderDown.Click += new System.EventHandler(this.btnOrderDown_Click);
            // 
            // btnOrderUp
            // 
            this.btnOrderUp.Image = ObriRel.Back.Kiosk.Properties.Resources.Up;
            this.btnOrderUp.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            resources.ApplyResources(this.btnOrderUp, "btnOrderUp");
            this.btnOrderUp.Name = "btnOrderUp";
            this.btnOrderUp.StyleController = this.layoutControlTop;
            this.btnOrderUp.Click += new System.EventHandler(this.btnOrderUp_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleLeft;
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.StyleController = this.layoutControlTop;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // layoutControlItem8
            // 
            this.layoutControlItem8.Control = this.btnOrderDown;
            resources.ApplyResources(this.layoutControlItem8, "layoutControlItem8");
            this.layoutControlItem8.Location = new System.Drawing.Point(347, 0);
            this.layoutControlItem8.MaxSize = new System.Drawing.Size(30, 24);
            this.layoutControlItem8.MinSize = new System.Drawing.Size(30, 24);
            this.layoutControlItem8.Name = "layoutControlItem8";
            this.layoutControlItem8.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 0, 0);
            this.layoutControlItem8.Size = new System.Drawing.Size(30, 29);
            this.layoutControlItem8.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem8.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem8.TextToControlDistance = 0;
            this.layoutControlItem8.TextVisible = false;
            // 
            // layoutControlItem9
            // 
            this.layoutControlItem9.Control = this.btnOrderUp;
            resources.ApplyResources(this.layoutControlItem9, "layoutControlItem9");
            this.layoutControlItem9.Location = new System.Drawing.Point(377, 0);
            this.layoutControlItem9.MaxSize = new System.Drawing.Size(30, 24);
            this.layoutControlItem9.MinSize = new System.Drawing.Size(30, 24);
            this.layoutControlItem9.Name = "layoutControlItem9";
            this.layoutControlItem9.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 0, 0);
            this.layoutControlItem9.Size = new System.Drawing.Size(30, 29);
            this.layoutControlItem9.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem9.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem9.TextToControlDistance = 0;
            this.layoutControlItem9.TextVisible = false;
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem4,
            this.layoutControlItem6,
            this.layoutControlItem2,
            this.layoutControlItem11,
            this.layoutControlItem8,
            this.layoutControlItem9,
            this.emptySpaceItem1,
            this.layoutControlItem3});
            this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup1.Name = "layoutControlGroup1";
            this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 6, 1);
            resources.ApplyResources(this.layoutControlGroup1, "layoutControlGroup1");
            this.layoutControlGroup1.Size = new System.Drawing.Size(923, 426);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // layoutControlItem4
            // 
            this.layoutControlItem4.Control = this.btnDelete;
            resources.ApplyResources(this.layoutControlItem4, "layoutControlItem4");
            this.layoutControlItem4.Location = new System.Drawing.Point(247, 0);
            this.layoutControlItem4.MaxSize = new System.Drawing.Size(120, 24);
            this.layoutControlItem4.MinSize = new System.Drawing.Size(100, 24);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 0, 0);
            this.layoutControlItem4.Size = new System.Drawing.Size(100, 29);
            this.layoutControlItem4.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem4.TextToControlDistance = 0;
            this.layoutControlItem4.TextVisible = false;
            // 
            // layoutControlItem6
            // 
            this.layoutControlItem6.Control = this.searchControl;
            resources.ApplyResources(this.layoutControlItem6, "layoutControlItem6");
            this.layoutControlItem6.Location = new System.Drawing.Point(527, 0);
            this.layoutControlItem6.MaxSize = new System.Drawing.Size(0, 29);
            this.layoutControlItem6.MinSize = new System.Drawing.Size(60, 29);
            this.layoutControlItem6.Name = "layoutControlItem6";
            this.layoutControlItem6.Padding = new DevExpress.XtraLayout.Utils.Padding(6, 2, 2, 2);
            this.layoutControlItem6.Size = new System.Drawing.Size(240, 29);
            this.layoutControlItem6.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem6.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem6.TextToControlDistance = 0;
            this.layoutControlItem6.TextVisible = false;
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this.btnExport;
            resources.ApplyResources(this.layoutControlItem2, "layoutControlItem2");
            this.layoutControlItem2.Location = new System.Drawing.Point(817, 0);
            this.layoutControlItem2.MaxSize = new System.Drawing.Size(80, 24);
            this.layoutControlItem2.MinSize = new System.Drawing.Size(65, 24);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 0, 0);
            this.layoutControlItem2.Size = new System.Drawing.Size(65, 29);
            this.layoutControlItem2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem2.TextToControlDistance = 0;
            this.layoutControlItem2.TextVisible = false;
            // 
            // layoutControlItem11
            // 
            this.layoutControlItem11.Control = this.groupControlUploadMenu;
            this.layoutControlItem11.FillControlToClientArea = false;
            resources.ApplyResources(this.layoutControlItem11, "layoutControlItem11");
            this.layoutControlItem11.Location = new System.Drawing.Point(0, 29);
            this.layoutControlItem11.Name = "layoutControlItem11";
            this.layoutControlItem11.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 1, 2);
            this.layoutControlItem11.Size = new System.Drawing.Size(917, 388);
            this.layoutControlItem11.TextLocation = DevExpress.Utils.Locations.Top;
            this.layoutControlItem11.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem11.TextToControlDistance = 0;
            this.layoutControlItem11.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem1, "emptySpaceItem1");
            this.emptySpaceItem1.Location = new System.Drawing.Point(767, 0);
            this.emptySpaceItem1.MaxSize = new System.Drawing.Size(50, 0);
            this.emptySpaceItem1.MinSize = new System.Drawing.Size(10, 10);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(50, 29);
            this.emptySpaceItem1.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this.buttonActions;
            resources.ApplyResources(this.layoutControlItem3, "layoutControlItem3");
            this.layoutControlItem3.Location = new System.Drawing.Point(407, 0);
            this.layoutControlItem3.MaxSize = new System.Drawing.Size(120, 24);
            this.layoutControlItem3.MinSize = new System.Drawing.Size(92, 24);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 0, 0);
            this.layoutControlItem3.Size = new System.Drawing.Size(120, 29);
            this.layoutControlItem3.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem3.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem3.TextToControlDistance = 0;
            this.layoutControlItem3.TextVisible = false;
            // 
            // layoutControlBottom
            // 
            this.layoutControlBottom.AllowCustomization = false;
            this.layoutControlBottom.Controls.Add(this.groupControlNomenclature);
            this.layoutControlBottom.Controls.Add(this.btnSaveAndClose);
            this.layoutControlBottom.Controls.Add(this.btnClose);
            this.layoutControlBottom.Controls.Add(this.btnSave);
            this.layoutControlBottom.Controls.Add(this.lastRevision);
            this.layoutControlBottom.Controls.Add(this.lastRevisionDate);
            resources.ApplyResources(this.layoutControlBottom, "layoutControlBottom");
            this.layoutControlBottom.Name = "layoutControlBottom";
            this.layoutControlBottom.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(153, 298, 250, 350);
            this.layoutControlBottom.Root = this.layoutControlGroupBottom;
            // 
            // groupControlNomenclature
            // 
            this.groupControlNomenclature.Appearance.BorderColor = ((System.Drawing.Color)(resources.GetObject("groupControlNomenclature.Appearance.BorderColor")));
            this.groupControlNomenclature.Appearance.Options.UseBorderColor = true;
            this.groupControlNomenclature.AppearanceCaption.BorderColor = ((System.Drawing.Color)(resources.GetObject("groupControlNomenclature.AppearanceCaption.BorderColor")));
            this.groupControlNomenclature.AppearanceCaption.Options.UseBorderColor = true;
            this.groupControlNomenclature.Controls.Add(this.panelNomenclature);
            resources.ApplyResources(this.groupControlNomenclature, "groupControlNomenclature");
            this.groupControlNomenclature.Name = "groupControlNomenclature";
            // 
            // panelNomenclature
            // 
            this.panelNomenclature.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelNomenclature.Controls.Add(this.btnAddSelectedProducts);
            resources.ApplyResources(this.panelNomenclature, "panelNomenclature");
            this.panelNomenclature.Name = "panelNomenclature";
            // 
            // btnAddSelectedProducts
            // 
            resources.ApplyResources(this.btnAddSelectedProducts, "btnAddSelectedProducts");
            this.btnAddSelectedProducts.Name = "btnAddSelectedProducts";
            this.btnAddSelectedProducts.Click += new System.EventHandler(this.btnAddSelectedProducts_Click);
            // 
            // btnSaveAndClose
            // 
            resources.ApplyResources(this.btnSaveAndClose, "btnSaveAndClose");
            this.btnSaveAndClose.Name = "btnSaveAndClose";
            this.btnSaveAndClose.StyleController = this.layoutControlBottom;
            this.btnSaveAndClose.Click += new System.EventHandler(this.btnSaveAndClose_Click);
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.StyleController = this.layoutControlBottom;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.Name = "btnSave";
            this.btnSave.StyleController = this.layoutControlBottom;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // lastRevision
            // 
            resources.ApplyResources(this.lastRevision, "lastRevision");
            this.lastRevision.Name = "lastRevision";
            this.lastRevision.Text = "Latest Revision:";
            this.lastRevision.Location = new System.Drawing.Point(){X = 10, Y = 315};
            this.lastRevision.StyleController = this.layoutControlBottom;
            // 
            // lastRevisionDate
            // 
            resources.ApplyResources(this.lastRevisionDate, "lastRevisionDate");
            this.lastRevisionDate.Name = "lastRevisionDate";
            // For some goddamn reason setting size in resources isn't working, but this is
            this.lastRevisionDate.Location = new System.Drawing.Point(){X = 100, Y = 315};
            this.lastRevisionDate.Width = 150;
            this.lastRevisionDate.StyleController = this.layoutControlBottom;
            // 
            // layoutControlGroupBottom
            // 
            resources.ApplyResources(this.layoutControlGroupBottom, "layoutControlGroupBottom");
            this.layoutControlGroupBottom.GroupBordersVisible = false;
            this.layoutControlGroupBottom.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItemBtnSave,
            this.layoutControlItemNomenclature,
            this.layoutControlItemBtnClose,
            this.layoutControlItemBtnSaveAndClose,
            this.emptySpaceItem2});
            this.layoutControlGroupBottom.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroupBottom.Name = "layoutControlGroupBottom";
            this.layoutControlGroupBottom.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 2, 2);
            this.layoutControlGroupBottom.Size = new System.Drawing.Size(923, 255);
            this.layoutControlGroupBottom.TextVisible = false;
            // 
            // layoutControlItemBtnSave
            // 
            this.layoutControlItemBtnSave.Control = this.btnSave;
            resources.ApplyResources(this.layoutControlItemBtnSave, "layoutControlItemBtnSave");
            this.layoutControlItemBtnSave.Location = new System.Drawing.Point(495, 227);
            this.layoutControlItemBtnSave.MaxSize = new System.Drawing.Size(140, 24);
            this.layoutControlItemBtnSave.MinSize = new System.Drawing.Size(140, 24);
            this.layoutControlItemBtnSave.Name = "layoutControlItemBtnSave";
            this.layoutControlItemBtnSave.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 0, 0);
            this.layoutControlItemBtnSave.Size = new System.Drawing.Size(140, 28);
            this.layoutControlItemBtnSave.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemBtnSave.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemBtnSave.TextToControlDistance = 0;
            this.layoutControlItemBtnSave.TextVisible = false;
            // 
            // layoutControlItemNomenclature
            // 
            this.layoutControlItemNomenclature.Control = this.groupControlNomenclature;
            resources.ApplyResources(this.layoutControlItemNomenclature, "layoutControlItemNomenclature");
            this.layoutControlItemNomenclature.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemNomenclature.Name = "layoutControlItemNomenclature";
            this.layoutControlItemNomenclature.Padding = new DevExpress.XtraLayout.Utils.Padding(5, 5, 1, 6);
            this.layoutControlItemNomenclature.Size = new System.Drawing.Size(923, 227);
            this.layoutControlItemNomenclature.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemNomenclature.TextToControlDistance = 0;
            this.layoutControlItemNomenclature.TextVisible = false;
            // 
            // layoutControlItemBtnClose
            // 
            this.layoutControlItemBtnClose.Control = this.btnClose;
            resources.ApplyResources(this.layoutControlItemBtnClose, "layoutControlItemBtnClose");
            this.layoutControlItemBtnClose.Location = new System.Drawing.Point(635, 227);
            this.layoutControlItemBtnClose.MaxSize = new System.Drawing.Size(150, 24);
            this.layoutControlItemBtnClose.MinSize = new System.Drawing.Size(143, 24);
            this.layoutControlItemBtnClose.Name = "layoutControlItemBtnClose";
            this.layoutControlItemBtnClose.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 0, 0);
            this.layoutControlItemBtnClose.Size = new System.Drawing.Size(145, 28);
            this.layoutControlItemBtnClose.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemBtnClose.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemBtnClose.TextToControlDistance = 0;
            this.layoutControlItemBtnClose.TextVisible = false;
            // 
            // layoutControlItemBtnSaveAndClose
            // 
            this.layoutControlItemBtnSaveAndClose.Control = this.btnSaveAndClose;
            resources.ApplyResources(this.layoutControlItemBtnSaveAndClose, "layoutControlItemBtnSaveAndClose");
            this.layoutControlItemBtnSaveAndClose.Location = new System.Drawing.Point(780, 227);
            this.layoutControlItemBtnSaveAndClose.MaxSize = new System.Drawing.Size(150, 24);
            this.layoutControlItemBtnSaveAndClose.MinSize = new System.Drawing.Size(140, 24);
            this.layoutControlItemBtnSaveAndClose.Name = "layoutControlItemBtnSaveAndClose";
            this.layoutControlItemBtnSaveAndClose.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 5, 0, 0);
            this.layoutControlItemBtnSaveAndClose.Size = new System.Drawing.Size(143, 28);
            this.layoutControlItemBtnSaveAndClose.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemBtnSaveAndClose.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemBtnSaveAndClose.TextToControlDistance = 0;
            this.layoutControlItemBtnSaveAndClose.TextVisible = false;
            // 
            // emptySpaceItem2
            // 
            this.emptySpaceItem2.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem2, "emptySpaceItem2");
            this.emptySpaceItem2.Location = new System.Drawing.Point(143, 227);
            this.emptySpaceItem2.MinSize = new System.Drawing.Size(10, 28);
            this.emptySpaceItem2.Name = "emptySpaceItem2";
            this.emptySpaceItem2.Size = new System.Drawing.Size(352, 28);
            this.emptySpaceItem2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemNavigateToNomenclature});
            this.contextMenu.Name = "contextMenu";
            resources.ApplyResources(this.contextMenu, "contextMenu");
            // 
            // toolStripMenuItemNavigateToNomenclature
            // 
            this.toolStripMenuItemNavigateToNomenclature.Name = "toolStripMenuItemNavigateToNomenclature";
            resources.ApplyResources(this.toolStripMenuItemNavigateToNomenclature, "toolStripMenuItemNavigateToNomenclature");
            this.toolStripMenuItemNavigateToNomenclature.Click += new System.EventHandler(this.toolStripMenuItemNavigateToNomenclature_Click);
            // 
            // SSTMenuEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerControl);
            this.Name = "SSTMenuEditor";
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
            this.splitContainerControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlTop)).EndInit();
            this.layoutControlTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuActions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlUploadMenu)).EndInit();
            this.groupControlUploadMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.treeListExternalHierarchy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSourceTreeItems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlBottom)).EndInit();
            this.layoutControlBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlNomenclature)).EndInit();
            this.groupControlNomenclature.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelNomenclature)).EndInit();
            this.panelNomenclature.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupBottom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemBtnSave)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemNomenclature)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemBtnClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemBtnSaveAndClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;
        private ExternalHierarchyEditorSearchControl searchControl;
        private DevExpress.XtraEditors.SimpleButton btnExport;
        private DevExpress.XtraEditors.SimpleButton btnDelete;
        private DevExpress.XtraTreeList.Columns.TreeListColumn clmnOrder;
        private DevExpress.XtraTreeList.Columns.TreeListColumn clmnName;
        private DevExpress.XtraTreeList.Columns.TreeListColumn clmnProduct;
        private DevExpress.XtraEditors.GroupControl groupControlUploadMenu;
        private DevExpress.XtraTreeList.TreeList treeListExternalHierarchy;
        private System.Windows.Forms.BindingSource bindingSource;
        /// <summary>
        /// Child source that exposes the TreeItems member of bindingSource; it is the tree list's
        /// DataSource.
        /// </summary>
        private System.Windows.Forms.BindingSource bindingSourceTreeItems;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnClose;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemNavigateToNomenclature;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem6;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem7;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem11;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem8;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem9;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemBtnSave;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemBtnClose;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private DevExpress.XtraEditors.PanelControl panelNomenclature;
        private DevExpress.XtraEditors.SimpleButton btnAddSelectedProducts;
        private DevExpress.XtraEditors.GroupControl groupControlNomenclature;
        private DevExpress.XtraEditors.LabelControl lastRevision;
        private DevExpress.XtraEditors.LabelControl lastRevisionDate;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemNomenclature;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.LayoutControl layoutControlTop;
        private DevExpress.XtraLayout.LayoutControl layoutControlBottom;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupBottom;
        private DevExpress.XtraEditors.SimpleButton btnSaveAndClose;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemBtnSaveAndClose;
        private DevExpress.XtraBars.BarButtonItem barButtonItemCollapse;
        private DevExpress.XtraBars.BarButtonItem barButtonItemExpand;
        private DevExpress.XtraBars.BarManager barManager;
        private DevExpress.XtraBars.PopupMenu popupMenuActions;
        private DevExpress.XtraEditors.DropDownButton buttonActions;
        private DevExpress.XtraEditors.SimpleButton buttonForceUpload;
        private System.Windows.Forms.ImageList imageListTree;
    }
}
