/*
 * Spec caches the first child and the box collider on first use, then hands that child to
 * ObserveCamera.Spec. Select passes an armor selection to the context set by Init, if there is
 * one.
 */
using UnityEngine;

public class MenuSpec : MonoBehaviour
{
    private Transform main;
	private BoxCollider boxCollider;
	private QuaneRel.UI.Menu.Heroes.ArmorElement context;

    public void Spec()
    {
        if (main == null)
        {
            main = transform.GetChild(0);
            boxCollider = GetComponent<BoxCollider>();
        }

        ObserveCamera.singleton.Spec(true, main, false);
    }

	public void Init(QuaneRel.UI.Menu.Heroes.ArmorElement context)
	{
		this.context = context;
	}

	public void Select()
	{
		if (context != null)
		{
			context.SelectArmor(true);
		}
	}
}
