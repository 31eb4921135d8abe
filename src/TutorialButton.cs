/*
 * A click target that sits over the current tutorial mask's element. A mouse release inside it
 * waits 0.1 seconds, then hides that mask and shows the next, whose OnEnable rebinds this button.
 */
using UnityEngine;

public class TutorialButton : MonoBehaviour
{
	public TutorialMask Current;
	public TutorialMask Next;

	private RectTransform parentTransform;

	private float delayTimer;

	protected void Awake()
	{
		parentTransform = (RectTransform)transform.parent;
	}

	protected void Update()
	{
		// While the delay runs, the button stops following the element and ignores clicks.
		if(delayTimer > 0)
		{
			delayTimer -= Time.deltaTime;
			if(delayTimer <= 0)
			{
				Current.gameObject.SetActive(false);
				if(Next != null)
				{
					Next.gameObject.SetActive(true);
				}
			}
		}
		else
		{
			if(Current != null)
			{
				parentTransform.position = Current.Element.position;
				parentTransform.sizeDelta = new Vector2(Current.Element.rect.width, Current.Element.rect.height);

				if(Input.GetMouseButtonUp(0))
				{
					if(RectTransformUtility.RectangleContainsScreenPoint(parentTransform, Input.mousePosition, Camera.main))
					{
						delayTimer = 0.1f;
					}
				}
			}
		}
	}
}
