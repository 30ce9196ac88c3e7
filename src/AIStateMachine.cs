/*
 * Holds one of four AI states in a public field that the inspector or other code can set, and
 * Update branches on that state once each frame.
 */
using UnityEngine;

public class AIStateMachine : MonoBehaviour
{
    public enum AIState
    {
        casual,
        cautious,
        searching,
        pursuit
    }
    public AIState state;

	// Use this for initialization
	void Start () 
    {
	}
	
	// Update is called once per frame
	void Update () 
    {
        switch(state)
        {
            case AIState.casual:
                
                break;
            case AIState.cautious:
                
                break;
            case AIState.searching:
                
                break;
            case AIState.pursuit:
                
                break;
        }
	}
}
