/*
 * Turns some of this object's child images grayscale, depending on the number shown in each
 * image's label. FillTargets gathers image/label pairs from the child hierarchy into sprites. If
 * it finds none, it tries again later. The public Apply clears the pairs and starts a fill. When a
 * fill finds at least one pair, it raises fillSuccess, which runs the private Apply. That method
 * keeps only images whose label is empty or "0" and gives them a pooled material built from the
 * Grayscale shader.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Logger = SimpleLogger.Logger;

public class CustomGrayscaleByLabelValue : MonoBehaviour
{
    /// <summary>
    /// Counts delayed refills. It is only ever incremented, so the component gets at most five
    /// delayed retries over its whole life.
    /// </summary>
    private int fillingCounter = 0;

    public Shader Grayscale;
    private static Action dos;
    private Action fillSuccess = delegate { };
    protected Dictionary<Image, Text> sprites = new Dictionary<Image, Text>();
    protected readonly List<Material> _materialPool = new List<Material>();

    private event Action FillSuccess
    {
        add { fillSuccess += value; }
        remove { fillSuccess -= value; }
    }

    public void Awake()
    {
        name = gameObject.name;
        // FillSuccess only wraps the fillSuccess delegate, so this parameterless Apply runs each time
        // FillTargets finds at least one target.
        FillSuccess += Apply;
    }

    public void FillTargets()
    {
        Logger.Log();
        RectTransform[] rects = GetComponentsInChildren<RectTransform>();
        sprites.Clear();

        List<Image> imgs = new List<Image>();
        foreach (RectTransform rect in rects)
        {
            // GetComponentInChildren also checks the rect itself, so parent and child rects can
            // yield the same Image; the ContainsKey check below drops such duplicates.
            Image img = rect.GetComponentInChildren<Image>();
            if (img)
            {
                imgs.Add(img);
            }
        }

        foreach (Image img in imgs)
        {
            if (img.transform.childCount == 0)
            {
                continue;
            }
            if (sprites.ContainsKey(img))
            {
                continue;
            }
            // Only the first child is checked for the label, so an image whose Text is on a later
            // child is skipped.
            Text label = img.transform.GetChild(0).GetComponent<Text>();
            if (label == null)
            {
                continue;
            }
            sprites.Add(img, label);
        }

        Logger.Log("sprites.Count = " + sprites.Count);
        if (sprites.Count > 0)
        {
            fillSuccess();
        }
        else if (fillingCounter < 5)
        {
            fillingCounter++;
            // Retries after 0.3 seconds, for children that may not exist yet.
            Invoke("FillTargets", 0.3f);
        }
        else
        {
            Debug.LogError("CustomGrayscaleByLabelValue Can't fill the target");
        }
    }

    public void Apply(bool coroutine, string shaderName = "")
    {
        if (!string.IsNullOrEmpty(shaderName))
        {
            Grayscale = Shader.Find(shaderName);
            Debug.LogError("shaderName " + shaderName);
        }

        // When coroutine is false, the call only empties sprites and nothing is refilled or
        // recoloured.
        sprites.Clear();
        if (coroutine)
        {
            if (transform.childCount > 0)
            {
                FillTargets();
            }
            else
            {
                Invoke("FillTargets", 0.3f);
            }
        }

    }

    private void Apply()
    {
        Logger.Log();
        if (sprites.Count == 0)
        {
            return;
        }

        List<Image> delFromList = new List<Image>();
        foreach (KeyValuePair<Image, Text> image in sprites)
        {
            // For example, a label "3" drops its image from the set and leaves that image
            // untouched, while a label "0" or "" keeps the image for grayscale.
            if (!string.IsNullOrEmpty(image.Value.text) && !(image.Value.text.Equals("0")))
            {
                delFromList.Add(image.Key);
            }
        }

        foreach (Image image in delFromList)
        {
            sprites.Remove(image);
        }

        foreach (KeyValuePair<Image, Text> sprite in sprites)
        {
            Image img = sprite.Key;

            if (Grayscale == null)
            {
                Debug.LogError("Grayscale shader = null");
                return;
            }

            Material grayscaleMat = null;
            Logger.Log("Grayscale != null");
            // All kept images share one material per shader, looked up by its generated name, so
            // repeated Apply calls reuse it instead of creating another.
            grayscaleMat = _materialPool.Find(m => m.name.Contains("grayscale_material " + Grayscale.name));

            if (grayscaleMat == null && img != null)
            {
                grayscaleMat = new Material(Grayscale);
                grayscaleMat.name = "grayscale_material " + Grayscale.name;
                _materialPool.Add(grayscaleMat);
            }
            Logger.Log("grayscaleMat.name = " + grayscaleMat.name);
            img.material = grayscaleMat;
        }
    }

    private void OnDestroy()
    {
        FillSuccess -= Apply;
        _materialPool.Clear();
    }
}
