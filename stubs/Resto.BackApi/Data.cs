// Stand-in for the back-office program's entities (see README, stubs): the members the plugins read,
// filled from the stand-in's JSON data file (BackData.json) or, for PluginSettings, from the plugin
// settings records the front stand-in shares.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Data
{
    public abstract class Entity
    {
        public Guid Id { get; set; }
        public bool Deleted { get; set; }
    }

    public abstract class NamedEntity : Entity
    {
        public string Name { get; set; }
        public override string ToString() => Name;
    }

    public abstract class ProductTreeEntity : Entity
    {
        public string Name { get; set; }
        public string NameLocal { get => _nameLocal ?? Name; set => _nameLocal = value; }
        private string _nameLocal;
        public Guid? ParentId { get; set; }
        public override string ToString() => NameLocal;
    }

    public enum ProductType { DISH, GOODS, MODIFIER, SERVICE, PREPARED }

    public class Product : ProductTreeEntity
    {
        public string FullName { get; set; }
        public string Num { get; set; }
        public ProductType Type { get; set; }
        public Guid? MainUnitId { get; set; }
        public Guid? ScaleId { get; set; }
        /// <summary>The product's main measuring unit (from MainUnitId).</summary>
        public MeasureUnit MainUnit => Framework.Data.EntityManager.INSTANCE.Get<MeasureUnit>(MainUnitId ?? Guid.Empty) ?? MeasureUnit.Portion;
        /// <summary>The sizes of the product's scale.</summary>
        public IEnumerable<ProductSize> ProductSizes => ScaleId == null ? null : Framework.Data.EntityManager.INSTANCE.Get<ProductScale>(ScaleId.Value)?.GetSizes();
    }

    public class ProductGroup : ProductTreeEntity { }

    public class ProductSize : Entity
    {
        public string NameLocal { get; set; }
    }

    public class ProductScale : Entity
    {
        public string NameLocal { get; set; }
        public List<ProductSize> Sizes { get; set; } = new List<ProductSize>();
        public IEnumerable<ProductSize> GetSizes() => Sizes.Where(s => !s.Deleted);
    }

    public class MeasureUnit : Entity
    {
        public static readonly MeasureUnit Portion = new MeasureUnit { NameLocal = "шт", SystemName = "pcs" };
        public string NameLocal { get; set; }
        public string SystemName { get; set; }
    }

    public class MarketingSource : NamedEntity { }
    public class PointOfSale : NamedEntity { }
    /// <summary>A restaurant group (department section) the terminals belong to.</summary>
    public class Group : NamedEntity { }
    public class Table : NamedEntity
    {
        public int Number { get; set; }
        public Guid? SectionId { get; set; }
    }
    public class OrderType : NamedEntity { }

    /// <summary>A plugin settings record: one per PluginKey, its settings serialized in RawValue.</summary>
    public class PluginSettings : Entity
    {
        public PluginSettings(Guid id, Guid pluginKey, string name, string rawValue)
        {
            Id = id;
            PluginKey = pluginKey;
            Name = name;
            RawValue = rawValue;
            Created = DateTime.Now;
        }
        public Guid PluginKey { get; set; }
        public string Name { get; set; }
        public string RawValue { get; set; }
        public DateTime? DeletedDate { get; set; }
        public DateTime Created { get; set; }
        public int Version { get; set; }
    }

    public class Department : NamedEntity { }
}
