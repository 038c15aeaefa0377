/*
 * On Awake, shows the logo from TextureLoader at its native size, then loads the EntryPoint scene
 * half a second later via Invoke.
 */
using QuaneRel.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ZalrizoLogoHandler:MonoBehaviour
{

    public Image Image;
    void Awake()
    {
        Sprite spriteToSet = null;

        spriteToSet = TextureLoader.LoadZalrizoLogo();
        Image.sprite = spriteToSet;
        Image.SetNativeSize();
        Invoke("LoadConnectScene", 0.5f);
    }

    private void LoadConnectScene()
    {
        SceneManager.LoadScene("EntryPoint");
    }

}
