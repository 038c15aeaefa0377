/*
 * Runs the bound command when clicked. The delayed path waits 0.2 seconds in a coroutine first.
 * Nothing runs when no command is bound.
 */
using System.Collections;

public class AttackButtonHandler : NguiCommandBinding
{
	public AttackButtonHandler()
	{
	}

	public void OnClick()
	{
	}

	public void InternalClick()
	{
		if (this._command == null)
		{
			return;
		}
		
		this._command.DynamicInvoke();
	}

	private void OnClickInTime()
	{
		StartCoroutine(this.StartInTime());
	}

	private IEnumerator StartInTime()
	{
		yield return new UnityEngine.WaitForSeconds(0.2f);
		
		this.InternalClick(); 
	}
}
