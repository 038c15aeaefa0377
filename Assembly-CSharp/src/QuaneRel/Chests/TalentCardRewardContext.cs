/*
 * Holds one talent card reward for binding: the talent itself as a nested context, plus a card
 * count, icon, name and rarity text.
 */
using EZData;
using QuaneRel.Talents;
using UnityEngine;

namespace QuaneRel.Chests
{
    public class TalentCardRewardContext : EZData.Context
    {
        /// <summary>
        /// A VariableContext rather than a Property, so a view can bind through to the
        /// TalentContext's own properties; Talent reads and writes its Value.
        /// </summary>
        public readonly VariableContext<TalentContext> TalentEzVariableContext = new VariableContext<TalentContext>();

        public TalentContext Talent
        {
            get { return TalentEzVariableContext.Value; }
            set { TalentEzVariableContext.Value = value; }
        }

        /// <summary>
        /// A plain int with no checks, so zero or negative counts pass through to the view
        /// unchanged.
        /// </summary>
        public int Amount
        {
            get { return AmountProperty.GetValue(); }
            set { AmountProperty.SetValue(value); }
        }

        private readonly Property<int> _privateAmountProperty = new Property<int>();

        public Property<int> AmountProperty { get { return _privateAmountProperty; } }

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

        /// <summary>
        /// Rarity is plain text, separate from the Sprite icon; nothing in this type ties it to
        /// Icon or Name.
        /// </summary>
        public string Rarity
        {
            get { return RarityProperty.GetValue(); }
            set { RarityProperty.SetValue(value); }
        }

        private readonly Property<string> _privateRarityProperty = new Property<string>();

        public Property<string> RarityProperty { get { return _privateRarityProperty; } }
    }
}
