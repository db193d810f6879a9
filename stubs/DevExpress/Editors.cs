// Plain stand-in of DevExpress editors, bars and layout controls (see README, stubs): Windows Forms controls
// carrying the members the code sets; layout items only place their control.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum Locations { Default, Left, Top, Right, Bottom }

    public class AppearanceOptions { public bool UseBorderColor { get; set; } public bool UseFont { get; set; } public bool UseForeColor { get; set; } }
    public class AppearanceObject
    {
        public Color BorderColor { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.Utils;

    public enum SplitFixedPanel { None, Panel1, Panel2 }
    public enum DropDownArrowStyle { Default, Show, SplitButton, Hide }
    public enum ImageLocation { Default, TopCenter, MiddleLeft, MiddleCenter, MiddleRight, BottomCenter }

    public class XtraUserControl : UserControl { }

    public class SimpleButton : Button
    {
        public ImageLocation ImageLocation { get; set; }
        public object StyleController { get; set; }
    }

    public class DropDownButton : SimpleButton
    {
        public DropDownArrowStyle DropDownArrowStyle { get; set; }
        public object DropDownControl { get; set; }
        public object MenuManager { get; set; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            (DropDownControl as XtraBars.PopupMenu)?.ShowPopup(this, new Point(0, Height));
        }
    }

    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; }
        public object StyleController { get; set; }
    }

    public class PanelControl : Panel
    {
        /// <summary>
        /// This hides Panel.BorderStyle and is never drawn, so the stub shows no border for any
        /// value, unlike DevExpress.
        /// </summary>
        public new Controls.BorderStyles BorderStyle { get; set; }
    }

    public class GroupControl : GroupBox
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
    }

    public class SplitGroupPanel : Panel { }

    public class SplitContainerControl : SplitContainer
    {
        public new SplitFixedPanel FixedPanel { get => (SplitFixedPanel)(int)base.FixedPanel; set => base.FixedPanel = (FixedPanel)(int)value; }
        public bool Horizontal { get => Orientation == Orientation.Vertical; set => Orientation = value ? Orientation.Vertical : Orientation.Horizontal; }
        public SplitGroupPanel Panel => null;
        public int SplitterPosition { get => SplitterDistance; set { if (value > 0) SplitterDistance = value; } }
    }
}

namespace DevExpress.XtraBars
{
    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : Component
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public event ItemClickEventHandler ItemClick;
        public void PerformClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
    }
    public class BarButtonItem : BarItem { }

    public class BarItems : List<BarItem> { }

    public class BarManager : Component
    {
        public bool DockingEnabled { get; set; }
        public ContainerControl Form { get; set; }
        public BarItems Items { get; } = new BarItems();
        public int MaxItemId { get; set; }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public class LinksInfo : List<LinkPersistInfo> { }

    public class PopupMenu : Component
    {
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        public BarManager Manager { get; set; }
        public string Name { get; set; }

        public void ShowPopup(Control control, Point point)
        {
            var menu = new ContextMenuStrip();
            foreach (var link in LinksPersistInfo)
            {
                var item = link.Item;
                menu.Items.Add(item.Caption ?? item.Name, null, (s, e) => item.PerformClick());
            }
            menu.Show(control, point);
        }
    }
}

namespace DevExpress.XtraLayout.Utils
{
    public struct Padding
    {
        public Padding(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left, Right, Top, Bottom;
    }
}

namespace DevExpress.XtraLayout
{
    using DevExpress.Utils;

    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }
    public enum TextLocation { Default, Left, Top, Right, Bottom }

    public class BaseLayoutItem : Component
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Size MaxSize { get; set; }
        public Size MinSize { get; set; }
        public Size TextSize { get; set; }
        public bool TextVisible { get; set; }
        public int TextToControlDistance { get; set; }
        public Locations TextLocation { get; set; }
        public SizeConstraintsType SizeConstraintsType { get; set; }
        public Utils.Padding Padding { get; set; }
        public bool AllowHotTrack { get; set; }
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        public Control Control { get; set; }
        public bool FillControlToClientArea { get; set; }
    }

    public class EmptySpaceItem : BaseLayoutItem { }

    public class LayoutItems : List<BaseLayoutItem> { }

    public class LayoutControlGroup : BaseLayoutItem
    {
        public LayoutItems Items { get; } = new LayoutItems();
        public bool GroupBordersVisible { get; set; }
    }

    public class CustomizationFormOptions { public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; } }
    public class LayoutViewOptions { public bool UseDefaultDragAndDropRendering { get; set; } }

    /// <summary>Places each item's control at the item's location and size.</summary>
    public class LayoutControl : Panel
    {
        public bool AllowCustomization { get; set; }
        public CustomizationFormOptions OptionsCustomizationForm { get; } = new CustomizationFormOptions();
        public LayoutViewOptions OptionsView { get; } = new LayoutViewOptions();
        public LayoutControlGroup Root { get; set; }

        /// <summary>
        /// Only Root's direct LayoutControlItems are placed, at their own Location and Size. Nested
        /// groups, empty space, padding, captions and size constraints are ignored, unlike
        /// DevExpress, which arranges the whole item tree and draws item text.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (Root == null) return;
            foreach (var item in Root.Items)
                if (item is LayoutControlItem li && li.Control != null)
                    li.Control.Bounds = new Rectangle(li.Location, li.Size);
        }
    }
}
