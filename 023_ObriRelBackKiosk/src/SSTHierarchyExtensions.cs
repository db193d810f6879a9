using System.Collections.Generic;
using Get.KioskData.Menu;
using Resto.Data;

namespace ObriRel.Back.Kiosk
{
    internal static class SSTHierarchyExtensions
    {
        /// <summary>Adds the catalogue's groups and products to the hierarchy, each under its catalogue parent.</summary>
        public static void AddTreeEntities(this SSTHierarchy hierarchy, List<ProductTreeEntity> entities)
        {
            foreach (var entity in entities)
            {
                hierarchy.Items.Add(new HierarchyMenuItem
                {
                    Id = entity.Id,
                    Name = entity.Name,
                    Code = (entity as Product)?.Num,
                    IsProduct = entity is Product,
                    PID = entity.ParentId,
                });
            }
        }
    }
}
