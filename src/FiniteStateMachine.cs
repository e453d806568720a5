using System.Collections.Generic;

/// <summary>
/// State machine of an owner T whose states are FSMState&lt;T, U&gt; keyed by their StateID U. A
/// change always exits the current state and enters the new one, even when both are the same.
/// </summary>
public class FiniteStateMachine<T, U>
{
	private T owner;

	private Dictionary<U, FSMState<T, U>> states = new Dictionary<U, FSMState<T, U>>();

	private FSMState<T, U> currentState;

	private FSMState<T, U> previousState;

	public FiniteStateMachine(T owner)
	{
		this.owner = owner;
	}

	/// <summary>
	/// A later state with the same StateID replaces the earlier one.
	/// </summary>
	public void RegisterState(FSMState<T, U> state)
	{
		state.RegisterState(owner);
		states[state.StateID] = state;
	}

	/// <summary>
	/// The new state is current before its Enter runs, so a change made inside Enter wins.
	/// </summary>
	public void ChangeState(U stateID)
	{
		FSMState<T, U> nextState;
		if (!states.TryGetValue(stateID, out nextState))
		{
			UnityEngine.Debug.LogWarning("State " + stateID + " is not registered");
			return;
		}
		if (currentState != null)
		{
			currentState.Exit();
		}
		previousState = currentState;
		currentState = nextState;
		currentState.Enter();
	}

	public U GetCurrentState()
	{
		return (currentState != null) ? currentState.StateID : default(U);
	}

	public U GetPreviousState()
	{
		return (previousState != null) ? previousState.StateID : default(U);
	}

	public void RevertToPreviousState()
	{
		if (previousState != null)
		{
			ChangeState(previousState.StateID);
		}
	}

	public void Update(float deltaTime)
	{
		if (currentState != null)
		{
			currentState.Execute(deltaTime);
		}
	}
}
