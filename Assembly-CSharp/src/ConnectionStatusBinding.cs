/*
 * Shows a four-bar signal indicator. On Bind it looks up a float property at Path in the NGUI data
 * context, and whenever that value changes it colours each bar active or inactive by ping
 * thresholds. Unbind detaches the handler and clears the property, so a late change does nothing.
 */
using EZData;
using UnityEngine;
using UnityEngine.UI; // Required when Using UI elements.
 
[System.Serializable]
public class ConnectionStatusBinding : NguiBinding {
    public Image part1;
    public Image part2;
    public Image part3;
    public Image part4;
    public Color ActiveColor = Color.white;
    public Color DeactiveColor = Color.gray;

    protected Property<float> _ping;

    public override void Awake()
    {
        base.Awake();
    }

    protected override void Unbind() {
        base.Unbind();

        if (_ping != null) {
            _ping.OnChange -= OnChange;
            _ping = null;
        }
    }

    protected override void Bind() {
        base.Bind();

        // If no context is found, Bind leaves _ping unset and the bars keep their current colours.
        NguiDataContext context = GetContext(Path);
        if (context == null)
            return;

        _ping = context.FindProperty<float>(Path, this);
        if (_ping != null)
        {
            _ping.OnChange += OnChange;
        }
    }

    protected override void OnChange() {
        base.OnChange();
        if (_ping == null) {
            return;
        }

        float ping = _ping.GetValue();
        // Lower ping lights more bars: up to 50 lights four, above 50 and below 80 three, 80 up to
        // 110 two, and 110 or more one. For example, 95 leaves part1 and part2 active and part3
        // and part4 grey.
        if (ping <= 50)
        {
            part1.color = ActiveColor;
            part2.color = ActiveColor;
            part3.color = ActiveColor;
            part4.color = ActiveColor;
        }
        else if (ping > 50 && ping < 80)
        {
            part1.color = ActiveColor;
            part2.color = ActiveColor;
            part3.color = ActiveColor;
            part4.color = DeactiveColor;
        }
        else if (ping >= 80 && ping < 110)
        {
            part1.color = ActiveColor;
            part2.color = ActiveColor;
            part3.color = DeactiveColor;
            part4.color = DeactiveColor;
        }
        else if (ping >= 110)
        {
            part1.color = ActiveColor;
            part2.color = DeactiveColor;
            part3.color = DeactiveColor;
            part4.color = DeactiveColor;
        }
        else if(ping == -1)
        {
            part1.color = DeactiveColor;
            part2.color = DeactiveColor;
            part3.color = DeactiveColor;
            part4.color = DeactiveColor;
        }
    }
}
