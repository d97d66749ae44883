/*
 * Keeps one flag per animator state tag: entering a state tagged Attack, Fall, Shoot or Empty sets
 * its flag and leaving clears it; other tags change nothing, and only the first matching tag
 * counts.
 */
using UnityEngine;

public class AnimationStateMonitor : StateMachineBehaviour {
    public bool Attacking, Falling, Firing, Empty;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        SetState(stateInfo, true);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        SetState(stateInfo, false);
    }

    private void SetState(AnimatorStateInfo stateInfo, bool value) {
        if (stateInfo.IsTag("Attack"))
            Attacking = value;
        else if (stateInfo.IsTag("Fall"))
            Falling = value;
        else if (stateInfo.IsTag("Shoot"))
            Firing = value;
        else if (stateInfo.IsTag("Empty"))
            Empty = value;
    }
}
