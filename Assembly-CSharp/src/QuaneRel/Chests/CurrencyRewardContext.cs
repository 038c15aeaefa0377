/*
 * Holds one currency reward as bindable EZData values: currency kind, amount, total amount, icon
 * and name, each exposed both as a plain property and as the Property object a view binds to.
 */
using EZData;
using QuaneRel.InGame;
using UnityEngine;

namespace QuaneRel.Chests
{
    public class CurrencyRewardContext : EZData.Context
    {
        /// <summary>
        /// The enum is stored as an int in CurrencyProperty and cast back on read, so bindings see
        /// the numeric value, and any int set on the Property comes back cast to Currency even if
        /// no member matches.
        /// </summary>
        public Currency Currency
        {
            get { return (Currency) CurrencyProperty.GetValue(); }
            set { CurrencyProperty.SetValue((int) value); }
        }

        private readonly Property<int> _privateCurrencyProperty = new Property<int>();

        public Property<int> CurrencyProperty { get { return _privateCurrencyProperty; } }

        public int Amount
        {
            get { return AmountProperty.GetValue(); }
            set { AmountProperty.SetValue(value); }
        }

        private readonly Property<int> _privateAmountProperty = new Property<int>();

        public Property<int> AmountProperty { get { return _privateAmountProperty; } }

        /// <summary>
        /// Kept separate from Amount; this type does not derive one from the other.
        /// </summary>
        public int TotalAmount
        {
            get { return TotalAmountProperty.GetValue(); }
            set { TotalAmountProperty.SetValue(value); }
        }

        private readonly Property<int> _privateTotalAmountProperty = new Property<int>();

        public Property<int> TotalAmountProperty { get { return _privateTotalAmountProperty; } }

        public Sprite Icon
        {
            get { return IconProperty.GetValue(); }
            set { IconProperty.SetValue(value); }
        }

        private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();

        public Property<Sprite> IconProperty { get { return _privateIconProperty; } }

        public string Name
        {
            get { return NameProperty.GetValue(); }
            set { NameProperty.SetValue(value); }
        }

        private readonly Property<string> _privateNameProperty = new Property<string>();

        public Property<string> NameProperty { get { return _privateNameProperty; } }
    }
}
