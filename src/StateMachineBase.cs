using UnityEngine;

/// <summary>
/// Stores current and previous states as System.Enum, so each subclass can use its own enum.
/// </summary>
public class StateMachineBase : ExtendedMonoBehaviour
{
	protected System.Enum _currentState;
	
	protected System.Enum _previousState;

	protected virtual void DoNothing ()
	{
	}
}
