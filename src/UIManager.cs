using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Battle UI feedback: the gold won on the result panels and the hit marker.
/// </summary>
public class UIManager : MonoBehaviour
{
	#region # SINGLETON #

	private static UIManager _instance;
	public static UIManager Instance { get{ return _instance; } }

	#endregion

	#region # CONFIG #

	// Gold texts of the victory and game over panels
	[SerializeField]
	private Text[] _goldTexts = new Text[0];

	[SerializeField]
	private GameObject _hitmark;

	// Unscaled seconds the hit marker stays on
	[SerializeField]
	private float _hitmarkTime = 0.2f;

	#endregion

	private float _hitmarkEnd;

	#region # METHODS #

	private void Awake()
	{
		_instance = this;
		_hitmark.SetActive(false);
	}

	public void GainedGold(int amount)
	{
		for(int i = 0; i < _goldTexts.Length; i++)
		{
			_goldTexts[i].text = "+" + amount;
		}
	}

	public void Hitmark()
	{
		_hitmarkEnd = Time.unscaledTime + _hitmarkTime;
		_hitmark.SetActive(true);
	}

	private void Update()
	{
		if(_hitmark.activeSelf && Time.unscaledTime >= _hitmarkEnd)
		{
			_hitmark.SetActive(false);
		}
	}

	#endregion
}
