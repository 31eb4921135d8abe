/*
 * When enabled, registers itself and its successor with the shared tutorial button.
 */
using UnityEngine;

public class TutorialMask : MonoBehaviour
{
	public RectTransform Element;

	public TutorialButton MaskButton;

	public TutorialMask Next;

	protected void OnEnable()
	{
		MaskButton.Current = this;
		MaskButton.Next = Next;
	}
}
