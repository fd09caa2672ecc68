/*
 * Relays the end of an animation: when a state named "Animate" exits, every IAnimationWrapper on
 * the animator's GameObject gets OnAnimationEnd.
 */
using UnityEngine;

using static Ez.Msg.EzMsg;

public class AnimationWrapper : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.IsName("Animate"))
        {
            animator.gameObject.Send<IAnimationWrapper>(a => a.OnAnimationEnd());
        }
    }
}
