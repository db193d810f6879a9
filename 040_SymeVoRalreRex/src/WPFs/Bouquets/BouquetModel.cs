/*
 * A bouquet entry in the bouquets window list, holding only an Id and a display Name; ToString
 * returns Name so the list can show it directly.
 */
using SymeVo.RalreRex.WPFs.BouquetBuilder;
using Newtonsoft.Json;
using System;

namespace SymeVo.RalreRex.WPFs.Bouquets
{
    public class BouquetModel
    {
        [JsonConstructor]
        public BouquetModel() { }


        public BouquetModel(Guid id, string name)
        {
            Id = id;
            Name = name;
        }
        
        
        public Guid Id { get; set; }
        public string Name { get; set; }


        /// <summary>
        /// Returns true only when obj is a BouquetBuilderModel with the same Id; any other type,
        /// including another BouquetModel, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BouquetBuilderModel model)
                return model.Id.Equals(Id);

            return false;
        }

        public override string ToString() => Name;
    }
}
