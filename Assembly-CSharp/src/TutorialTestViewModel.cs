/*
 * Test bootstrap that builds a fresh Ninject kernel from MenuTutorialModule, resolves
 * TutorialTestContext with its injected element, and sets it as the root NGUI data context.
 */
using Ninject;
using UnityClient;
using UnityEngine;


public class TutorialTestViewModel : MonoBehaviour
{
    public NguiDataContext Root;

    private void Awake()
    {
        var kernel = UnityInjector.GetNewKernel(new MenuTutorialModule());
        var context = kernel.Get<TutorialTestContext>();
        Root.SetContext(context);

        Debug.Log("interactable = " + context.TotalCostTipInteractable.GetHashCode());
    }
}
