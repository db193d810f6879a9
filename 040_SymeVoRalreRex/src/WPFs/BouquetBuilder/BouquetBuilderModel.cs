/*
 * Holds one bouquet component line (id, name, unit price, quantity and line total) for data
 * binding and JSON serialization. Amount and FullPrice raise PropertyChanged only when the stored
 * value changes. Their getters return the value passed through ShortFormat rather than the raw
 * field.
 */
using SymeVo.RalreRex.Extensions;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace SymeVo.RalreRex.WPFs.BouquetBuilder
{
    class BouquetBuilderModel : INotifyPropertyChanged
    {
        private decimal _amount, _fullPrice;

        [JsonConstructor]
        public BouquetBuilderModel() { }


        /// <summary>
        /// Leaves Price and FullPrice at zero.
        /// </summary>
        public BouquetBuilderModel(Guid id, string name, decimal amount)
        {
            Id = id;
            Name = name;
            Amount = amount;
        }

        /// <summary>
        /// FullPrice is computed once here, and later changes to Price or Amount do not update it.
        /// For example, price 12.50 and amount 3 give 37.50.
        /// </summary>
        public BouquetBuilderModel(Guid id, string name, decimal price, int amount)
        {
            Id = id;
            Name = name;
            Amount = amount;
            Price = price;
            FullPrice = (price * amount);
        }


        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// The change check compares the raw field, while the getter returns the formatted value.
        /// </summary>
        public decimal FullPrice { get => _fullPrice.ShortFormat(); set { if (_fullPrice == value) return; _fullPrice = value; OnPropertyChanged(nameof(FullPrice)); } }
        public decimal Amount { get => _amount.ShortFormat(); set { if (_amount == value) return; _amount = value; OnPropertyChanged(nameof(Amount)); } }


        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));


        /// <summary>
        /// Two models are equal when their Ids match, whatever their name, price or amount.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BouquetBuilderModel model)
                return model.Id.Equals(Id);

            return false;
        }

        public override string ToString() => $"{Id} : {Name} - {Price}";
    }
}
