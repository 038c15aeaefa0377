using UnityEngine;
using UnityEngine.SceneManagement;
using QuaneRel.Utils;

/// <summary>
/// Shows the splash picture for the current scene (by its build index) on the attached UITexture.
/// </summary>
public class SplashSetuper : MonoBehaviour {
    UITexture splashTex;

    private void Awake()
    {
        splashTex = GetComponent<UITexture>();
        string textureName = "splash_" + SceneManager.GetActiveScene().buildIndex;

        // Skips the reload when the wanted texture is already shown, e.g. a prefab already holding
        // "splash_3".
        if (splashTex.mainTexture != null && textureName.Equals(splashTex.mainTexture.name))
            return;

        var loadedTexture = Resources.Load<Texture2D>("Splashes/" + textureName);
        splashTex.mainTexture = loadedTexture; 
        splashTex.MakePixelPerfect();
    }
}
