using System.Collections;
using UnityEngine;

/// <summary>
/// Pops a panel in: it grows from nothing and fades in over a short unscaled time.
/// </summary>
public class PopupControl : MonoBehaviour
{
	[SerializeField]
	private float _duration = 0.25f;

	public void Open()
	{
		StopAllCoroutines();
		StartCoroutine(OpenCr());
	}

	private IEnumerator OpenCr()
	{
		CanvasGroup group = GetComponent<CanvasGroup>();
		float t = 0;
		while(t < 1)
		{
			t = Mathf.Min(1, t + Time.unscaledDeltaTime / _duration);
			transform.localScale = Vector3.one * t;
			if(group)
			{
				group.alpha = t;
			}
			yield return null;
		}
	}
}
