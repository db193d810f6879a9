using System;
using Resto.Data;

namespace ObriRel.Back.Kiosk
{
    /// <summary>A row of the kiosk menu tree: a group or a product, placed under ParentId, ordered by Order.</summary>
    public abstract class ExternalHierarchyTreeItem
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string FullName { get; set; }
        public string ProductName { get; set; }
        public int Order { get; set; }
    }

    public class ExternalHierarchyTreeItemGroup : ExternalHierarchyTreeItem
    {
        public ProductGroup Group { get; set; }
    }

    public class ExternalHierarchyTreeItemProduct : ExternalHierarchyTreeItem
    {
        public Product Product { get; set; }
    }
}
