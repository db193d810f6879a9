/*
 * Models the menu settings exchanged with a settings server. SettingsResponse is an envelope whose
 * RawData string is read according to DataType. SettingsMenu is a flat list of KioskHierarchy
 * groups plus a revision time. It can be built from an SSTHierarchy, which turns a mixed list of
 * groups and products into one entry per group listing the ids of the products directly under it.
 */
using Get.KioskData.Menu;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Get.KioskData.Menu
{
    /// <summary>
    /// Ответ с сервером settings-server
    /// </summary>
    public class SettingsResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("org")]
        public string OrgId { get; set; }

        [JsonProperty("data_type")]
        public string DataType { get; set; }

        /// <summary>
        /// Здесь данные по типу данных
        /// </summary>
        [JsonProperty("raw_data")]
        public string RawData { get; set; }
    }

    /// <summary>
    /// Настройки меню
    /// </summary>
    public class SettingsMenu
    {
        public SettingsMenu()
        {
           // Both constructors start from an empty list, so the hierarchy constructor can Add to
           // it and a menu deserialized without kioskHierarchy still has a list.
           this.KioskHierarchy = new List<KioskHierarchy>();
        }

        /// <summary>
        /// Иерархия меню
        /// </summary>
        [JsonProperty("kioskHierarchy")]
        public List<KioskHierarchy> KioskHierarchy { get; set; }

        /// <summary>
        /// Дата обновления иерархии
        /// </summary>
        [JsonProperty("lastRevision")]
        public DateTime? LastRevision { get; set; }

        public SettingsMenu(SSTHierarchy hierarchicalMenu)
            :this()
        {
            // Groups are the non-product items sorted by Order. A nested group becomes its own
            // flat entry and keeps its parent only through ParrentGroupId.
            var menuGroups = hierarchicalMenu.Items.Where((w) => !w.IsProduct).ToList().OrderBy((o) => o.Order);
            foreach (var group in menuGroups)
            {
                // Only products whose PID equals this group's Id are collected, sorted by Order.
                // For example, products P2 (Order 2) and P1 (Order 1) give Products [P1, P2]. A
                // group with no products gets an empty list, and products whose PID matches no
                // group are left out.
                var products = hierarchicalMenu.Items.Where((w) => w.IsProduct && w.PID == group.Id).OrderBy((o) => o.Order)
                    .ToList();
                var productIds=new List<Guid>();
                foreach (var product in products)
                {
                    productIds.Add(product.Id);
                }

                var val = new KioskHierarchy
                {
                    GroupId = group.Id,
                    ParrentGroupId = group.PID,
                    Products = productIds,
                };
                this.KioskHierarchy.Add(val);
            }
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is SettingsMenu another))
                {
                    return false;
                }

                if(this.KioskHierarchy==another.KioskHierarchy
                    &&this.KioskHierarchy==another.KioskHierarchy
                    )
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Silently ignore
                return false;
            }
        }
    }
}
