/*
 * Rebuilds the row of target slots on each Show. It destroys the old slots, adds one slot per
 * target centred on x = 0 with targetWidth spacing, then sets the animator's IsShow flag and plays
 * two delayed pop sounds. mAnimator is fetched in Start, so Show relies on Start having run first.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TargetPreviewScript : MonoBehaviour 
{	
	public RectTransform singleTargetPrefab;
	public RectTransform targetContainer;
	public Text targetDescription;
	
	public int targetWidth = 100;

	private Animator mAnimator;
	private int mShowHash = Animator.StringToHash("IsShow");

	void Start () 
	{
		mAnimator = gameObject.GetComponent<Animator>();
	}
	
	public void Show(List<TargetInfo> targets)
	{
		foreach (RectTransform rt in targetContainer)
		{
			// Destroy takes effect at the end of the frame, but slot positions depend only on the
			// index, so the old children do not affect the new layout.
			Destroy(rt.gameObject);
		}
		
		for (int i = 0; i < targets.Count; ++i)
		{	
			RectTransform rt = Instantiate<RectTransform>(singleTargetPrefab);
			SingleTargetScript script = rt.GetComponent<SingleTargetScript>();
			script.Set(targets[i].targetImagePath, targets[i].collectCount, targets[i].targetCount);
			// Set turns on a check or cross mark, and this hides both again for the preview.
			script.ForPreviewPanel();
			rt.SetParent(targetContainer, false);
			// Centres the row around 0: with 3 targets of width 100, x is -100, 0 and 100; with 2,
			// it is -50 and 50.
			rt.localPosition = new Vector2((1 - targets.Count) * 0.5f * targetWidth + i * targetWidth, 9);
		}
		
		mAnimator.SetBool(mShowHash, true);
		AudioManager.instance.PlayPopWindowSoundWithDelay(0.1f);
		AudioManager.instance.PlayPopWindowSoundWithDelay(1.5f);
	}
	
	
}
