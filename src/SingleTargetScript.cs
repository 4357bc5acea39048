/*
 * Fills one target slot with a sprite loaded from Resources, the remaining count, and a check or
 * cross mark for whether the target was met. ForStartPanel and ForPreviewPanel are called after
 * Set to hide the marks, and for the start panel the count too.
 */
using UnityEngine;
using UnityEngine.UI;

public class SingleTargetScript : MonoBehaviour 
{
	public Image targetImage;
	public Text tagetCountText;
	public Image checkImage;
	public Image crossImage;


	public void Set(string targetImagePath, int collectCount, int targetCount)
	{
		targetImage.sprite = Resources.Load<Sprite>(targetImagePath);
		// Shows target minus collected; 3 collected of 10 shows "7".
		tagetCountText.text = string.Format("{0}", targetCount - collectCount);
		checkImage.gameObject.SetActive(collectCount >= targetCount);
		crossImage.gameObject.SetActive(collectCount < targetCount);
	}

	public void ForStartPanel()
	{
		tagetCountText.text = string.Empty;
		checkImage.gameObject.SetActive(false);
		crossImage.gameObject.SetActive(false);
	}

	public void ForPreviewPanel()
	{
		checkImage.gameObject.SetActive(false);
		crossImage.gameObject.SetActive(false);
	}
}
