using UnityEngine;

/// <summary>
/// The "default transition" simply leaves the current state and enters the new state.
/// </summary>
public class DefaultGameStateTransition : Core.BaseGameStateTransition
{
    public override void OnLoad()
    {
        base.OnLoad();

        // The base transition's OnLoad is empty, so loading counts as done at once.
        OnLoaded();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        OnComplete();
    }	
}
