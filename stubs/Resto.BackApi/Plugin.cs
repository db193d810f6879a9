// Stand-in for the back-office program's plugin API (see README, stubs): the navigation-bar section a plugin
// adds (INavBarPlugin → MenuGroup of MenuItems, each opening a BaseTabPage) and the tab manager.
using System;
using System.Windows.Forms;
using Resto.Framework.UI.Common;

namespace Resto.BackApi.Core.Plugin
{
    public interface IPluginAdapter { }

    /// <summary>A plugin that adds a section to the navigation bar; the host reads MenuGroup.</summary>
    public interface INavBarPlugin
    {
        MenuGroup MenuGroup { get; }
        void SetAdapter(IPluginAdapter adapter);
    }

    public abstract class BaseMenuItem
    {
        protected BaseMenuItem(string text) { Text = text; }
        public string Text { get; }
    }

    public class MenuItem : BaseMenuItem
    {
        public MenuItem(BaseTabPage tabPage, string text) : base(text) { TabPage = tabPage; }
        public BaseTabPage TabPage { get; }
    }

    public class MenuGroup
    {
        public MenuGroup(string name, BaseMenuItem[] items, string id)
        {
            Name = name;
            Items = items;
            Id = id;
        }
        public string Name { get; }
        public BaseMenuItem[] Items { get; }
        public string Id { get; }
    }
}

namespace Resto.Framework.UI.Common
{
    /// <summary>A tab of the back office: the host creates its control, loads it, and asks before closing.</summary>
    public abstract class BaseTabPage
    {
        protected int tabHelpIndex;
        protected string tabBaseName;

        protected BaseTabPage(string baseTabName) { tabBaseName = baseTabName; }

        public int HelpIndex => tabHelpIndex;
        public abstract UserControl CreateControl();
        public virtual string GetTabPageName() => tabBaseName;
        public virtual string GetTabPageId() => GetType().Name;
        public virtual bool LoadData(UserControl control) => true;
        public virtual bool Closed(UserControl control) => true;
    }

    /// <summary>The open tabs; the host says how the current one is closed.</summary>
    public class TabManager
    {
        public static readonly TabManager INSTANCE = new TabManager();
        public Action CloseCurrentTab { get; set; }
        public void DeleteCurrentTab() => CloseCurrentTab?.Invoke();
    }
}
