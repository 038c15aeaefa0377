/*
 * Toggles a menu object on each click. It swaps the icon and label between menu and close states,
 * then invokes the bound command if there is one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MenuButton : NguiCommandBinding
{
    public Image Icon;
    public Text Label;
    public GameObject Menu;

    private bool _showMenu;

    public void OnClick()
    {
        _showMenu = !_showMenu;
        Menu.SetActive(_showMenu);
        var icon = !_showMenu
            ? "menu_button_icon"
            : "close_button";

        Icon.sprite = (Sprite)Resources.Load(icon, typeof(Sprite));
        Label.text = !_showMenu
            ? "Menu"
            : "Close";
        Icon.SetNativeSize();

        if (_command == null)
        {
            return;
        }

        _command.DynamicInvoke();
    }

    private void OnClickInTime()
    {
        StartCoroutine(StartInTime());
    }

    /// <summary>
    /// Waits 0.2 seconds, then toggles the menu as a normal click would.
    /// </summary>
    private IEnumerator StartInTime()
    {
        yield return new WaitForSeconds(0.2f);
        OnClick();
    }
}
