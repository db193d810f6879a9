/*
 * Builds the kiosk's description of a combo: its id, total price, price-modification type, string
 * metadata and the groups of dishes a customer picks from. One constructor works from LanviLor
 * combo data plus a map of combo groups to their products. The other works from a
 * PackageSpecification, whose trigger group supplies the combo's main product. Both hand each
 * group to a DishPackageGroup constructor and keep only groups that end up with at least one dish,
 * so the total price is computed after that filtering. The parameterless constructor is the one
 * JSON deserialization uses.
 */
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Services;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.TRNs;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;

namespace ObriRel.Front.Kiosk.DTOs.Menu
{
    /// <summary>
    /// A combo as sent to the kiosk. It is built either from LanviLor combo data or from a
    /// PackageSpecification.
    /// </summary>
    public class DishPackage
    {
		#region Props

		[JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("price")]
        public decimal Price { get; set; }
        [JsonProperty("comboType")]
        public int ComboType { get; set; }
        [JsonProperty("meta")]
        public Dictionary<string, string> Meta { get; set; }
        /// <summary>
        /// A public field rather than a property, still serialized under "groups". It starts as an
        /// empty array, so a package that gets no groups serializes as [] rather than null.
        /// </summary>
        [JsonProperty("groups")]
        public DishPackageGroup[] Groups = new DishPackageGroup[0];
        [JsonProperty("tags")]
        public List<Tag> Tags { get; set; } = new List<Tag>();
        [JsonProperty("behaviorFlags")]
        public List<DishBehaviorFlag> BehaviorFlags { get; set; } = new List<DishBehaviorFlag>();
        [JsonProperty("triggerGroupId")]
        public Guid? TriggerGroupId { get; set; } = null;
        [JsonProperty("createdComboType")]
        public CreatedComboType CreatedComboType { get; set; }

		/// <summary>
		/// Groups dropped by the LanviLor constructor because none of their products survived
		/// filtering, keyed by group id with the group name as value; this property is left out of
		/// JSON.
		/// </summary>
		[JsonIgnore]
		public Dictionary<Guid, string> InvalidGroups { get; set; } = new Dictionary<Guid, string>();

		#endregion

		#region Constructors

		[JsonConstructor]
		public DishPackage()
        {
        }

        public DishPackage(
			ProductLanviLor combo, 
			Dictionary<ComboGroupInfoLanviLor, List<ComboProductLanviLor>> comboGroupsWithProducts, 
			List<ComboGroupLanviLor> comboGroups,
			Guid? mainCourseId,
			Guid? triggerGroupId,
			CreatedComboType createdComboType)
        {
            Id = (Guid)combo.Id;
            TriggerGroupId = triggerGroupId; 
            CreatedComboType = createdComboType;

            // All values are strings. On this path categoryId is always the text "null", and
            // mainCourseId is also the text "null" when no main course id is given.
            Meta = new Dictionary<string, string>
            {
                {"sourceActionId", combo.ComboAdditionalInfo.SourceActionId.ToString() },
                {"categoryId", "null" },
                {"mainCourseId", mainCourseId != null ? mainCourseId.Value.ToString() : "null"},
                {"price", combo.ComboAdditionalInfo.PriceModification.ToString()  }
            };

            ComboType = combo.ComboAdditionalInfo.PriceModificationType;

            var groups = new List<DishPackageGroup>();
            // Each entry pairs group info with that group's products. The matching
            // ComboGroupLanviLor is found with First, which throws InvalidOperationException if
            // comboGroups has no group with that id.
            foreach (var comboGroupByProducts in comboGroupsWithProducts)
            {
                // Ищем информацию о группе в списке комбо-групп по ключу (id группы) из пары
                var comboGroup = comboGroups.First(g => g.Id.Value.Equals(comboGroupByProducts.Key.ComboGroupId));

                var generatedGroup = new DishPackageGroup(comboGroupByProducts, combo, comboGroup);
                if (generatedGroup.Dishes.Count > 0)
                {
                    groups.Add(generatedGroup);
                }
                else
                {
                    InvalidGroups[Guid.Parse(generatedGroup.Id.ToString())] = generatedGroup.Name;
                }
			}

            Groups = groups.ToArray();
            // Type 0 takes PriceModification as the whole combo price. Any other type treats it as
            // a per-group price and multiplies it by the number of kept groups, so 150 with 3
            // non-empty groups gives 450.
            Price = combo.ComboAdditionalInfo.PriceModificationType == 0 ? combo.ComboAdditionalInfo.PriceModification
				:
				combo.ComboAdditionalInfo.PriceModification * Groups.Length;
        }

		public DishPackage(PackageSpecification comboSpecification)
        {
			CreatedComboType = CreatedComboType.BizLogic;
			// The main course is the first group whose lowercased name contains "триггер" or
			// "trigger" and that has exactly one product. If no group matches, or its product is
			// not found, only CreatedComboType is set: Id stays empty, Meta null, Groups empty and
			// Price 0.
			var mainCourse = comboSpecification.Groups
                .Where(g => g.Name.ToLower().Contains("триггер") || g.Name.ToLower().Contains("trigger"))
                .FirstOrDefault(g => g.Products.Length == 1);
            if (mainCourse != null)
            {
                var mainProduct = mainCourse.Products.First();
                var iikoProduct = PluginContext.Operations.TryGetProductById(mainProduct.ProductId);
                if (iikoProduct != null)
                {
                    // The combo takes the id of the trigger group's single product.
                    Id = iikoProduct.Id;
                    ComboType = comboSpecification.PriceModificationType;

                    Meta = new Dictionary<string, string>
                    {
                        {"sourceActionId", comboSpecification.SourceActionId.ToString() },
                        {"categoryId", comboSpecification.CategoryId.ToString() },
                        {"mainCourseId", mainCourse.Id.ToString()},
                        {"price", comboSpecification.PriceModification.ToString()  }
                    };

                    var groups = new List<DishPackageGroup>();
                    // id advances only when a group is kept, so Order values stay contiguous. If
                    // the second of three groups comes out empty, the kept ones get 0 and 1.
                    var id = 0;
                    // The trigger group itself is never offered as a selectable group.
                    foreach (var childModifier in comboSpecification.Groups.Where(g => g.Id != mainCourse.Id))
                    {
                        var newGroup = new DishPackageGroup(childModifier, id, comboSpecification, childModifier.IsMainGroup);
                        if (newGroup.Dishes.Count > 0)
                        {
                            groups.Add(newGroup);
                            id++;
                        }
                    }

                    Groups = groups.ToArray();
                    Price = comboSpecification.PriceModificationType == 0 ? comboSpecification.PriceModification
                        :
                        comboSpecification.PriceModification * Groups.Length;
                }
            }
        }

        #endregion

        /// <summary>
        /// Compares Id, Price, Groups and Meta; any exception during the comparison gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return false;
                }
                if (!(obj is DishPackage p))
                {
                    return false;
                }
                return (Id == p.Id) && (Price == p.Price) && (Groups == p.Groups) && (Meta == p.Meta);
            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
