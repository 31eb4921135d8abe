/*
 * A runtime debug panel that slides horizontally and edits shared gameplay options. Awake keeps a
 * single persistent instance, fills the static Options from the GameSetup asset, and copies those
 * values into whichever UI widgets are assigned. The option handlers then write widget changes
 * back into Options, which other code reads. Dragging moves the panel between _maxLeft and
 * _maxRight, and a fast enough release lets a coroutine carry it to one end.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class DebugMenu : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
{
	#region # SINGLETON #

	private static DebugMenu _instance;
	public static DebugMenu Instance { get{ return _instance; } }

	#endregion

	#region # PUBLIC #

	public static DebugOptions Options;

	#endregion

	#region # CONFIG #

	[SerializeField]
	private RectTransform _container;

	[SerializeField]
	private float _maxLeft;

	[SerializeField]
	private float _maxRight;

	[SerializeField]
	private float _autoOpenDelta;

	[SerializeField]
	private float _autoOpenSpeed;

	[SerializeField]
	private float _minOpenSpeed;

	[SerializeField]
	[Header("UI")]
	private Toggle _unitControlling;

	[SerializeField]
	private Toggle _areaMode;

	[SerializeField]
	private Slider _cloneAmount;

	[SerializeField]
	private Toggle _shadows;

	[SerializeField]
	private Toggle _animators;

	[SerializeField]
	private Slider _targetFrequency;

	[SerializeField]
	private Toggle _targetKill;

	[SerializeField]
	private Slider _framerate;

	[SerializeField]
	private Slider _resolution;

	[SerializeField]
	[Space]
	private GameObject _fps;

	[SerializeField]
	[Space]
	private GameSetup _setup;

	#endregion

	#region # METHODS #

	private void Awake()
	{
		// A second copy destroys itself before touching Options, so the first instance's values
		// survive scene reloads.
		if(Instance)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;

		// Options is created here, so it stays null until the first instance wakes.
		Options = new DebugOptions();
		Options.UnitControl = _setup.EnableUnitControlling;
		Options.AreaMode = _setup.UseAreaMode;
		Options.CloneAmount = _setup.CloneAmount;
		Options.Shadows = _setup.DisableShadows;
		Options.Animators = _setup.DisableAnimators;
		Options.TargetFrequency = _setup.LookTargetFrequency;
		Options.TargetKill = _setup.OnlyTargetWhenKilled;
		Options.Framerate = _setup.FrameRate;
		Options.Resolution = _setup.Resolution;

		if(_unitControlling)
		{
			_unitControlling.isOn = Options.UnitControl;
		}

		if(_areaMode)
		{
			_areaMode.isOn = Options.AreaMode;
		}

		if(_cloneAmount)
		{
			_cloneAmount.value = Options.CloneAmount;
		}

		if(_shadows)
		{
			_shadows.isOn = Options.Shadows;
		}

		if(_animators)
		{
			_animators.isOn = Options.Animators;
		}

		if(_targetFrequency)
		{
			_targetFrequency.value = Options.TargetFrequency;
		}

		if(_targetKill)
		{
			_targetKill.isOn = Options.TargetKill;
		}

		if(_framerate)
		{
			_framerate.value = Options.Framerate;
		}

		if(_resolution)
		{
			_resolution.value = Options.Resolution;
		}

		DisplayFPS(false);

		DontDestroyOnLoad(gameObject);
	}

	#region Option handling

	public void UnitControl(bool control)
	{
		Options.UnitControl = control;
	}

	public void AraMode(bool areamode)
	{
		Options.AreaMode = areamode;
	}

	public void CloneAmount(float amount)
	{
		// The slider's float is truncated, e.g. 3.7 becomes 3.
		Options.CloneAmount = (int)amount;
	}

	public void Shadows(bool disable)
	{
		Options.Shadows = disable;
	}

	public void Animators(bool disable)
	{
		Options.Animators = disable;
	}

	public void TargetFrequency(float frequency)
	{
		Options.TargetFrequency = frequency;
	}

	public void TargetKill(bool enable)
	{
		Options.TargetKill = enable;
	}

	public void FrameRate(float framerate)
	{
		Options.Framerate = (int)framerate;
		// This handler also applies the rate at once, while the other handlers only store their
		// value.
		Application.targetFrameRate = (int)framerate;
	}

	public void SetResolution(float resolution)
	{
		Options.Resolution = resolution;

		Resolution Changed = MainMenu._originalResolution;
		float Res = Options.Resolution;
		// Scales the resolution recorded in MainMenu, e.g. 1920x1080 at 0.5 gives 960x540, shown
		// full screen.
		Changed.width = (int)(MainMenu._originalResolution.width * Res);
		Changed.height = (int)(MainMenu._originalResolution.height * Res);
		Screen.SetResolution(Changed.width, Changed.height, true);
	}

	#endregion

	public void ReloadScene()
	{
		UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	public void UnloadAssets()
	{
		Resources.UnloadUnusedAssets();
	}

	public void DisplayFPS(bool display)
	{
		if(_fps)
		{
			_fps.SetActive(display);
		}
	}

	#endregion

	#region # CORE #

	public void Open(Vector2 direction)
	{
		Open(direction.x);
	}

	public void Open(float direction)
	{
		// Positions are clamped, so at either end x lands exactly on _maxLeft or _maxRight, which
		// AutoOpen relies on to stop.
		Vector2 containerPos = _container.anchoredPosition ;
		containerPos += Vector2.right * direction ;

		if(containerPos.x < _maxLeft)
		{
			containerPos.x = _maxLeft ;
		}
		else if(containerPos.x > _maxRight)
		{
			containerPos.x = _maxRight ;
		}

		_container.anchoredPosition = containerPos ;
	}

	private IEnumerator AutoOpen(float direction)
	{
		// Runs until the panel reaches an end. Unscaled time keeps it moving when Time.timeScale
		// is zero.
		while(_container.anchoredPosition.x != _maxLeft && _container.anchoredPosition.x != _maxRight)
		{
			Open(direction * Time.unscaledDeltaTime);
			yield return null;
		}
	}

	#endregion

	#region # CALLBACKS #

	void IDragHandler.OnDrag(PointerEventData eventData)
	{
		Open(eventData.delta.x);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		Vector2 delta = eventData.delta;
		// Only the last frame's horizontal delta counts, so a slow release leaves the panel where
		// it is.
		if(Mathf.Abs(delta.x) > _autoOpenDelta)
		{
			float velocity = eventData.delta.x;

			// Raises the speed to at least _minOpenSpeed and keeps its sign, e.g. with
			// _minOpenSpeed 5 a delta of -2 becomes -5.
			if(velocity > -_minOpenSpeed && velocity < 0)
			{
				velocity = -_minOpenSpeed;
			}
			else if(velocity < _minOpenSpeed && velocity > 0)
			{
				velocity = _minOpenSpeed;
			}

			StartCoroutine(AutoOpen(velocity * _autoOpenSpeed));
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// Stops a running AutoOpen so that the new drag alone moves the panel.
		StopAllCoroutines();
	}

	#endregion

	#region # CLASS #

	/// <summary>
	/// Shared option values. Each field is filled from GameSetup in Awake and then written by the
	/// matching handler above.
	/// </summary>
	public class DebugOptions
	{
		public bool UnitControl;

		public bool AreaMode;

		public int CloneAmount;

		public bool Shadows;

		public bool Animators;

		public float TargetFrequency;

		public bool TargetKill;

		public int Framerate;

		public float Resolution;
	}

	#endregion
}
