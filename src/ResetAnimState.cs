/*
 * When the animator leaves a state using this behaviour, PlayerMotion returns to 0 and the object
 * named Player is unfrozen.
 */
using UnityEngine;

public class ResetAnimState : StateMachineBehaviour {

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger("PlayerMotion", 0);
        GameObject.Find("Player").SendMessage("Freeze", false);
        
    }
}
