/*
 * Writes the localized string for key into a Text and/or a TextMesh, optionally in upper case.
 * While the lookup returns nothing or a value starting with '#', it shows that value or an error
 * marker and tries again every 20 seconds. It makes at most five attempts per Init.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class LocalizationTextBinder : MonoBehaviour
{
    public string key = string.Empty;
    public Text text;
    public TextMesh mesh;
    public bool toUpper = false;
    /// <summary>
    /// Reset by Init. Once it passes 5, SetText returns before doing anything more.
    /// </summary>
    private int _setCounter;
    private IDisposable _setDisposable = Disposable.Empty;

    private void Awake()
    {
        Init();
    }

    public void Init()
    {
        if (text == null)
        {
            text = GetComponent<Text>();
        }
        if (mesh == null)
        {
            mesh = GetComponent<TextMesh>();
        }
        _setCounter = 0;
        SetText();
    }

    private void SetText()
    {
        // Cancels any pending retry so that only one timer is ever scheduled.
        _setDisposable.Dispose();
        _setCounter++;
        if (_setCounter > 5)
        {
            return;
        }

        string textString = null;
        if (string.IsNullOrEmpty(key))
        {
            // An empty key on an object tagged "interText" leaves the text untouched. Any other
            // object shows the undefined marker.
            if (!tag.Equals("interText"))
            {
                textString = "#!#undefined#!#";
            }
        }else
        {
            textString = Language.Get(key, "localization");
            // A '#'-prefixed result is still displayed but is retried later.
            if (string.IsNullOrEmpty(textString) || textString[0] == '#')
            {
                _setDisposable = Observable.Timer(TimeSpan.FromSeconds(20))
                    .Subscribe(_ => { SetText(); });
                if (string.IsNullOrEmpty(textString))
                {
                    textString = "#!#error#!#";
                }
            }
        }
        if (string.IsNullOrEmpty(textString))
        {
            return;
        }
        if (toUpper)
        {
            textString = textString.ToUpper();
        }
        if (text != null)
        {
            text.text = textString;
        }
        if (mesh != null)
        {
            mesh.text = textString;
        }
    }

    private void OnDestroy()
    {
        _setDisposable.Dispose();
    }
}
