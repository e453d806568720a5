/*
 * Generic base for finite-state-machine states. It holds the owning entity and offers empty Enter,
 * Execute and Exit hooks.
 */
using System;

public class FSMState<T, U>
{
	public T entity;

	public void RegisterState(T _enityState)
	{
		entity = _enityState;
	}

	public virtual U StateID
	{
		get
		{
			// Subclasses must override this getter; otherwise any read throws.
			throw new ArgumentException("State ID not specified in child class");
		}
	}

	public virtual void Enter()
	{
	}

	public virtual void Execute(float dt)
	{
	}

	public virtual void Exit()
	{
	}
}
