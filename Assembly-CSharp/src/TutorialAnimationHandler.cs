/*
 * Scene singleton that drives the tutorial props. SetTotemStrikeNr maps strike counts to totem
 * clips, and Update watches the hero transform to press the button once and close the totem once
 * when the hero comes near each.
 */
using UnityEngine;

public class TutorialAnimationHandler : MonoBehaviour
{
    public Animation Button;
    public Transform ButtonCenter;

    public Animation Totem;
    public Transform TotemCenter;

    public static TutorialAnimationHandler Instance;

    private Transform _heroTr;

    private void Awake()
    {
        Instance = this;
    }

    public void SetLHeroTr(Transform heroTr)
    {
        _heroTr = heroTr;
    }

    bool _totemClosed;
    bool _buttonPressed;

    private void CloseTotem()
    {
        Totem.Play("Close");
    }

    private void PressButton()
    {
        Button.Play();
    }

    public void SetTotemStrikeNr(int strikeNr)
    {
        // Strikes 1 to 4 play Damage1 to Damage4, strike 5 plays Open, and higher counts play
        // nothing.
        if (strikeNr < 5)
        {
            Totem.Play("Damage"+strikeNr);
        }
        else if (strikeNr == 5)
        {
            Totem.Play("Open");
        }
    }

    private void Update()
    {
        if (!_buttonPressed && _heroTr != null)
        {
            var v = ButtonCenter.position - _heroTr.position;
            var dist = v.sqrMagnitude;

            if (dist <= 0.1f)
            {
                PressButton();
                _buttonPressed = true;
            }
        }

        if (!_totemClosed && _heroTr != null)
        {
            var dist = (TotemCenter.position - _heroTr.position).sqrMagnitude;

            // 90 is a squared distance, so the totem closes within about 9.5 units, while the
            // button needs about 0.32.
            if (dist <= 90)
            {
                CloseTotem();
                _totemClosed = true;
            }
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }
}
