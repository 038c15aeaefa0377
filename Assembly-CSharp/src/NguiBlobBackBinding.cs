/*
 * Shows blue gradients when the bound value is true and red ones when it is false: a vertical
 * gradient on Parent and a radial one on every child image.
 */
using UnityEngine;
using UnityEngine.UI;

public class NguiBlobBackBinding : NguiBooleanBinding
{
    public Image Parent;
    public Image[] Children;

    protected override void ApplyNewValue(bool newValue)
    {
        var front = newValue
            ? "gradient_vertical_blue"
            : "gradient_vertical_red";

        var back = newValue
            ? "gradient_radial_blue"
            : "gradient_radial_red";

        Parent.sprite = Resources.Load<Sprite>(front);
        for (int i = 0; i < Children.Length; i++)
        {
            Children[i].sprite = Resources.Load<Sprite>(back);
        }
    }
}
