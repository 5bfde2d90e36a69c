/*
 * Plays the named sound clip using the inherited startDelay, then calls completion at once, not
 * waiting for playback.
 */
using System;

public class PlayClipObjectAnimator : GameObjectAnimator {
    public string clipName;
    public override void setInstantly()
    {

    }
    public override void animate(Action completion)
    {
        if (clipName != null && clipName != string.Empty)
        {
            BBSoundFX.instance.playSound(clipName,startDelay);
        }
        completion();
    }
}
