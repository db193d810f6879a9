/*
 * Turns stored auto-adding dish records into display rows by resolving product and scale ids to
 * local names and mapping the type to a resource label. Convert loads every product and every
 * scale once through EntityManager, then builds one row per record whose Id is nonzero. If a
 * record's lookup throws, the record is shown as JSON with the exception in a message box and left
 * out, so the other records are still returned.
 */
using Get.KioskData.Menu;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRel.Back.Kiosk.Properties;
using Newtonsoft.Json;
using System.Windows;

namespace ObriRel.Back.Kiosk.GeneralSettings
{
    public class ViewAutoAddingDish
    {
        public int Id { get; set; }

        public string AddingDishName { get; set; }

        public string AddingSizeName { get; set; }

        public decimal Amount { get; set; }

        public string Type { get; set; }

        public string DishName { get; set; }

        public string ScaleName { get; set; }

        public bool ForEveryDish { get; set; }

        public static List<ViewAutoAddingDish> Convert(List<SKAutoAddingDish> skAutoAddingDishes)
        {
            // Null or empty input yields a new empty list rather than null.
            if (skAutoAddingDishes == null || skAutoAddingDishes.Count == 0)
            {
                return new List<ViewAutoAddingDish>();
            }

            var dishs = EntityManager.INSTANCE.GetAll<Resto.Data.Product>();
            var scales = EntityManager.INSTANCE.GetAll<Resto.Data.ProductScale>();
            var dtos = new List<ViewAutoAddingDish>();
            // Records with Id 0 are skipped and produce no row.
            foreach (var skAutoAddingDish in skAutoAddingDishes.Where(x => x.Id != 0))
            {
                try
                {
                    var addingDish = dishs.FirstOrDefault(x => x.Id == skAutoAddingDish.AddingDishId);
                    var dto = new ViewAutoAddingDish();
                    dto.Id = skAutoAddingDish.Id;
                    // A missing adding product leaves the name null instead of throwing.
                    dto.AddingDishName = addingDish?.NameLocal;

                    if (skAutoAddingDish.AddingDishSizeId.HasValue)
                    {
                        try
                        {
                            // A size name is set only when the product has more than one size and
                            // the id matches one of them; a product with one size or none leaves
                            // AddingSizeName null.
                            if (addingDish != null && addingDish.ProductSizes != null && addingDish.ProductSizes.Count() > 1)
                            {
                                var addingSize = addingDish.ProductSizes.FirstOrDefault(x => x.Id == skAutoAddingDish.AddingDishSizeId);
                                if (addingSize != null)
                                {
                                    dto.AddingSizeName = addingSize.NameLocal;
                                }
                            }
                            else
                            {
                                dto.AddingSizeName = null;
                            }
                        }
                        catch (Exception)
                        {
                            dto.AddingSizeName = null;
                        }
                    }

                    // First throws when the referenced product or scale is not among the loaded
                    // entities; the outer catch then drops the whole record. A record without an
                    // id gets an empty string instead.
                    dto.DishName = skAutoAddingDish.DishId.HasValue ? dishs.First(x => x.Id == skAutoAddingDish.DishId).NameLocal : "";
                    dto.ScaleName = skAutoAddingDish.ScaleId.HasValue ? scales.First(x => x.Id == skAutoAddingDish.ScaleId).NameLocal : "";
                    // Any type other than the three cases below keeps the label NaN.
                    var typeName = "NaN";
                    switch (skAutoAddingDish.Type)
                    {
                        case AutoAddingDishTypes.ForDish: typeName = Resources.ForDish; break;
                        case AutoAddingDishTypes.ForScale: typeName = Resources.ForScale; break;
                        case AutoAddingDishTypes.ForOrder: typeName = Resources.ForTheWholeOrder; break;
                    }

                    dto.Type = typeName;
                    dto.Amount = skAutoAddingDish.Amount;
                    // A null ForEveryDish counts as false.
                    dto.ForEveryDish = skAutoAddingDish.ForEveryDish.HasValue ? skAutoAddingDish.ForEveryDish.Value : false;
                    dtos.Add(dto);
                }
                catch (Exception ex)
                {
                    // Raised once per failing record, so several bad records open several dialogs.
                    MessageBox.Show($"{JsonConvert.SerializeObject(skAutoAddingDish)}\n{ex}");
                }
            }

            return dtos;
        }
    }
}
