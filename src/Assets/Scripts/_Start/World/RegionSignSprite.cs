/*
 * Maps a region sign's availability and affordability onto one of three named UI states.
 */
using Talrora.UI.State;
using UnityEngine;

public class RegionSignSprite : MonoBehaviour
{
    public static readonly string AFFORDABLE_STATE = "Affordable";
    public static readonly string UNAFFORDABLE_STATE = "Unaffordable";
    public static readonly string UNAVAILABLE_STATE = "Unavailable";

    [SerializeField]
    private UIStateController stateController;

    public void SetSignState(bool isAvailable, bool canAfford)
    {
        // Unavailability wins: when isAvailable is false the state is Unavailable whatever
        // canAfford is.
        string newState = isAvailable ? (canAfford ? AFFORDABLE_STATE : UNAFFORDABLE_STATE) : UNAVAILABLE_STATE;

        // ChangeState is skipped when the name already matches.
        if (stateController.CurrentStateName != newState)
        {
            stateController.ChangeState(newState);
        }
    }
}
