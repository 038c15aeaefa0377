/*
 * Builds a runtime tuning panel for the public fields of the RPGMotor and RPGCamera on the same
 * object. Awake caches the three components and, by reflection, the field lists of the motor and
 * camera. OnGUI redraws the panel on every GUI pass. Each field becomes a label plus an editor
 * chosen by the type of its current value, and the edit is written straight back into the
 * component. While the left button is held over the panel, the controller and camera are disabled
 * so clicks there do not also steer.
 */
using System;
using System.Reflection;
using UnityEngine;

public class DemoGUI : MonoBehaviour
{
    public float MenuPositionY = 10;
    public float MenuPositionX;
    public float MenuWidth = 250;
    public float ContentToMenuOffset = 5;
    public float LabelWidth = 140;
    public float InputWidth = 80;
    public float InputSmallWidth = 25;
    public float InputOffset = 20;
    public float InnerInputOffset = 5;
    public float InputHeight = 21;

    /// <summary>
    /// Public fields of the motor and camera types, as returned by GetFields; their array order
    /// sets the row order.
    /// </summary>
    FieldInfo[] _motorInputs;
    FieldInfo[] _cameraInputs;

    RPGController _rpgController;
    RPGMotor _rpgMotor;
    RPGCamera _rpgCamera;

    void Awake()
    {
        _rpgController = GetComponent<RPGController>();
        _rpgMotor   = GetComponent<RPGMotor>();
        _rpgCamera  = GetComponent<RPGCamera>();

        _motorInputs  = _rpgMotor.GetType().GetFields();
        _cameraInputs = _rpgCamera.GetType().GetFields();
    }

    void OnGUI()
    {
        if (_rpgMotor == null || _rpgCamera == null)
            return;

        // Rebuilt every pass, so any MenuWidth set elsewhere is replaced; with the defaults
        // 2*5+140+5+80 = 235, so on a 1920-pixel screen the left edge is 1920-235-10 = 1675.
        MenuWidth = (2*ContentToMenuOffset + LabelWidth + InnerInputOffset + InputWidth);
        MenuPositionX = Screen.width - MenuWidth - 10;

        // E.g. 10 motor and 12 camera fields at height 21 give 22*21-42 = 420 pixels.
        var labelRect = new Rect(MenuPositionX, MenuPositionY, MenuWidth,
                                 (_motorInputs.Length + _cameraInputs.Length)*InputHeight - 2*InputHeight);
        GUI.Box(labelRect, "Variables");
        // Checked every pass, so both components come back on once the button is released or the
        // cursor leaves the box.
        if (labelRect.Contains(Event.current.mousePosition) && Input.GetMouseButton(0))
        {
            _rpgController.enabled = _rpgCamera.enabled = false;
        }
        else
        {
            _rpgController.enabled = _rpgCamera.enabled = true;
        }

        int i;
        string nInput;

        // Rows start 20 pixels below the panel top, InputOffset apart. A value boxed as int is
        // parsed as int, any other as float; unparsable text, such as an empty box, throws
        // FormatException, which is swallowed, so the field keeps its old value.
        for (i = 0; i < _motorInputs.Length; i++)
        {
            GUI.Label(new Rect(MenuPositionX + ContentToMenuOffset, MenuPositionY + 20 + i * InputOffset, LabelWidth, InputHeight), _motorInputs[i].Name);

            nInput = GUI.TextField(new Rect(MenuPositionX + ContentToMenuOffset + LabelWidth + InnerInputOffset, MenuPositionY + 20 + i * InputOffset, InputWidth, InputHeight), _motorInputs[i].GetValue(_rpgMotor).ToString());
            try
            {
                if (_motorInputs[i].GetValue(_rpgMotor) is int)
                    _motorInputs[i].SetValue(_rpgMotor, int.Parse(nInput));
                else
                    _motorInputs[i].SetValue(_rpgMotor, float.Parse(nInput));
            }
            catch(FormatException) {}
        }

        // j continues the row count below the motor rows and starts at -1 because it is
        // incremented before use; types other than float, bool, Vector3 and KeyCode still take a
        // row that stays empty.
        var j = -1;
        for (var n = 0; n < _cameraInputs.Length; n++)
        {
            j++;
            if (_cameraInputs[n].GetValue(_rpgCamera) is float)
            {
                GUI.Label(
                    new Rect(MenuPositionX + ContentToMenuOffset, MenuPositionY + 20 + (j + _motorInputs.Length)*InputOffset, LabelWidth, InputHeight), _cameraInputs[n].Name);
                nInput = GUI.TextField(
                    new Rect(MenuPositionX + ContentToMenuOffset + LabelWidth + InnerInputOffset, MenuPositionY + 20 + (j + _motorInputs.Length)*InputOffset,InputWidth, InputHeight), _cameraInputs[n].GetValue(_rpgCamera).ToString());
                try
                {
                    _cameraInputs[n].SetValue(_rpgCamera, float.Parse(nInput));
                }
                catch(FormatException) {}
            }
            else if (_cameraInputs[n].GetValue(_rpgCamera) is bool)
            {
                GUI.Label(new Rect(MenuPositionX + ContentToMenuOffset, MenuPositionY + 20 + (j + _motorInputs.Length)*InputOffset, LabelWidth, InputHeight), _cameraInputs[n].Name);
                // The current value reaches the toggle through its string form, and the toggle
                // state is written back on every pass, edited or not.
                var nInput2 = GUI.Toggle(new Rect(MenuPositionX + ContentToMenuOffset + LabelWidth+InnerInputOffset, MenuPositionY + 20 + (j + _motorInputs.Length) * InputOffset, InputWidth, InputHeight), bool.Parse(_cameraInputs[n].GetValue(_rpgCamera).ToString()), string.Empty);
                _cameraInputs[n].SetValue(_rpgCamera, nInput2);
            }
            else if (_cameraInputs[n].GetValue(_rpgCamera) is Vector3)
            {
                GUI.Label(
                    new Rect(MenuPositionX + ContentToMenuOffset, MenuPositionY + 20 + (j + _motorInputs.Length)*InputOffset, LabelWidth, InputHeight), _cameraInputs[n].Name);

                var v = ((Vector3)_cameraInputs[n].GetValue(_rpgCamera));
                // Each component gets a box InputSmallWidth wide, stepped 25 + 5*0.5 = 27.5 pixels
                // apart with the defaults, showing one decimal.
                var v3 = new float[3]
                {
                    v.x, v.y, v.z
                };

                var vInput = new string[3];

                for (int k = 0; k < 3; k++)
                {
                    vInput[k] = GUI.TextField(
                        new Rect(MenuPositionX + ContentToMenuOffset + LabelWidth + InnerInputOffset + k * (InputSmallWidth + InnerInputOffset * 0.5f), 
                            MenuPositionY + 20 + (j + _motorInputs.Length) * InputOffset,
                            InputSmallWidth, InputHeight), String.Format("{0:0.0}", v3[k]));
                }
                try
                {
                    // Only components whose text was edited are parsed; the others keep their
                    // stored value, e.g. 0.123 stays 0.123 although 0.1 is displayed.
                    for (int k = 0; k < 3; k++)
                        if (vInput[k] != String.Format("{0:0.0}", v3[k]))
                            v3[k] = float.Parse(vInput[k]);
                    _cameraInputs[n].SetValue(_rpgCamera, new Vector3(v3[0], v3[1], v3[2]));
                }
                catch(FormatException) {}
            }
            else if (_cameraInputs[n].GetValue(_rpgCamera) is KeyCode)
            {
                // Undoing the increment lets the next field reuse this row, so KeyCode fields get
                // none.
                j--;
            }
        }
    }
}
