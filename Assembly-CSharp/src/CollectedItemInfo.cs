/*
 * Wraps one reward entry as three EZData string properties (icon, text, chest icon) next to a
 * plain Item value. Each string has a backing Property field that views bind to and a plain
 * accessor that reads or writes it. The chest constructor runs the main one first with a null
 * icon, then fills only the chest icon.
 */
using EZData;
using QuaneRel.Utils;

/// <summary>
/// One line of the collected popup: the reward's icon and text, and the chest it came out of
/// (if any). Without an icon the reward's own one is shown.
/// </summary>
public class CollectedItemInfo : Context
{
    private readonly Property<string> _privateIconProperty = new Property<string>();
    private readonly Property<string> _privateTextProperty = new Property<string>();
    private readonly Property<string> _privateChestIconProperty = new Property<string>();

    public CollectedItemInfo(CollectedPopup.Item item, string icon, string text)
    {
        Item = item;
        // A null or empty icon counts as missing, so the sprite comes from RewardParser for this
        // item.
        Icon = string.IsNullOrEmpty(icon) ? RewardParser.GetSpriteBase(item) : icon;
        Text = text;
    }

    public CollectedItemInfo(CollectedPopup.ChestType chest, CollectedPopup.Item item, string text)
        : this(item, null, text)
    {
        // The enum name is lowercased and prefixed, so ChestType.Steel gives "chest_steel".
        ChestIcon = "chest_" + chest.ToString().ToLower();
    }

    public CollectedPopup.Item Item { get; private set; }

    public Property<string> IconProperty
    {
        get { return _privateIconProperty; }
    }

    public string Icon
    {
        get { return IconProperty.GetValue(); }
        set { IconProperty.SetValue(value, false); }
    }

    public Property<string> TextProperty
    {
        get { return _privateTextProperty; }
    }

    public string Text
    {
        get { return TextProperty.GetValue(); }
        set { TextProperty.SetValue(value, false); }
    }

    public Property<string> ChestIconProperty
    {
        get { return _privateChestIconProperty; }
    }

    public string ChestIcon
    {
        get { return ChestIconProperty.GetValue(); }
        set { ChestIconProperty.SetValue(value, false); }
    }
}
