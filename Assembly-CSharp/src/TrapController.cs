/*
 * After unlinkTime seconds, the object detaches from its parent and turns the trap model's forward
 * axis to world up. After appearAnimDelay more seconds it fires the animator's "appear" trigger.
 * Invoke calls these steps by name, so renaming either method breaks the chain.
 */
using UnityEngine;

public class TrapController : MonoBehaviour {

    public Transform trapModel;
    public Animator animator;

    public float unlinkTime = 0.5f;

    public float appearAnimDelay = 0.2f;

	void Start () {
	    Invoke("Unlink", unlinkTime);
	}

    void Unlink()
    {
        transform.parent = null;
        trapModel.transform.rotation = Quaternion.LookRotation(Vector3.up);

        Invoke("StartAppearAnim", appearAnimDelay);
    }

    void StartAppearAnim()
    {
        animator.SetTrigger("appear");
    }
	
	void Update()
	{
	}
}
