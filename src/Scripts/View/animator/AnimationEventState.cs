/*
 * Forwards end and event calls, each with an optional string, to handler delegates that other code
 * assigns, and does nothing when no handler is set.
 */
using UnityEngine;

public class AnimationEventState : MonoBehaviour {

	public delegate void AnimationEventHandler(string param);

	public AnimationEventHandler animationEndHandler;
	public AnimationEventHandler animationEventHandler;

	public void PlayEnd (string value=null) {
		if (animationEndHandler != null)
			animationEndHandler(value);
	}

	public void PlayEvent(string value=null){
		if (animationEventHandler != null) {
			animationEventHandler (value);
		}
	}

	/// <summary>
	/// Clearing both handlers on destruction drops this component's references to their targets.
	/// </summary>
	void OnDestroy(){
		if (animationEndHandler != null) {
			animationEndHandler = null;
		}
		if (animationEventHandler != null) {
			animationEventHandler = null;
		}
	}
}
