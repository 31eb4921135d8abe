/*
 * Shows a loading screen while the match scene loads additively, then hands control to the game
 * after a tap. Start pauses time, sets the background image and hint from the database, and starts
 * LoadLevel, which waits two seconds and passes load progress to SetProgress. Update animates the
 * dotted label, eases the slider toward the target, and swaps the label for the tap prompt at full
 * progress. Play, called by the tap button, starts clean either directly or after a network event
 * in a room with several players.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
    #region SERIALIZED
    [SerializeField]
    [Space]
    private GameDatabase _database;
    #region EDITOR
    [Header("UI")]
    [SerializeField]
    private float _progressSpeed = 0.2f;
    [SerializeField]
    private Slider _loadingSlider;
    [SerializeField]
    private Image _progressImage;
    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private Text _hitText;
    [SerializeField]
    private Text _loadingText;
    [SerializeField]
    private Text _tapText;
    [SerializeField]
    private Text _waitingText;
    [Header("Customize")]
    [SerializeField]
    private float _loadingTextDotsTime;
    #endregion
    #endregion

    #region GLOBAL
    private Canvas _parent;
    /// <summary>
    /// Starts at -1 so that the first SetProgress(0) call in Start passes the strictly-higher
    /// check.
    /// </summary>
    private float _progress = -1;
    private float _currentProgress;
    private float _startProgressTime;
    #endregion

    #region DOTS
    /// <summary>
    /// -1 means no dots; SetDots advances the counter before it builds the text.
    /// </summary>
    private float _currentDots = -1;
    private float _currentDotTime;
    private const string _loadingString = "LOADING";
    private const int _maxDots = 5;
    #endregion

    [SerializeField]
    private Gradient _progressColors;

    #region UNITY
    void Awake()
    {
        _parent = GetComponentInParent<Canvas>();
    }
    void Start()
    {
        // Time is paused here, so every timer in this class reads unscaled time.
        Time.timeScale = 0;
        SetProgress(0);
        _loadingText.text = "加载中";
        _currentDotTime = _loadingTextDotsTime;
        _backgroundImage.sprite = Resources.Load<Sprite>(_database.GetLoadingImage);
        _hitText.text = _database.GetLoadingHint;
        _loadingText.enabled = true;
        _tapText.enabled = false;
        _waitingText.enabled = false;

        StartCoroutine(LoadLevel());
    } 
    #endregion

    IEnumerator LoadLevel()
    {
        // Wait 2 seconds before loading the match scene.
        float start = Time.unscaledTime;
        // Counts unscaled time because timeScale is 0, and a wait on scaled time would never
        // finish.
        while (Time.unscaledTime - start < 2)
            yield return null;

        AsyncOperation op = SceneManager.LoadSceneAsync(GameDatabase.Match.Scene, LoadSceneMode.Additive);
        op.allowSceneActivation = true;
        while (!op.isDone)
        {
            SetProgress(op.progress);
            yield return new WaitForEndOfFrame();
        }

        // An additively loaded scene does not become active by itself, so it is made active once
        // loading is done.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(GameDatabase.Match.Scene));
    }

    /// <summary>
    /// Called by Tap button.
    /// </summary>
    public void Play()
    {
        // Taps are ignored until the target progress reaches 1.
        if (_progress < 1)
            return;

        if (GameDatabase.Match.Level == -2 && PhotonNetwork.room.PlayerCount > 1)
        {
            _tapText.enabled = false;
            _waitingText.enabled = true;
            // One handler serves both events, so the game starts whether the other player finishes
            // loading or disconnects.
            PhotonManager.Instance.onLoadedByBoth += Instance_onLoadedByBoth;
            PhotonManager.Instance.onOtherDisconnected += Instance_onLoadedByBoth;
            PhotonManager.Instance.LoadComplete();
        }
        else
            StartCoroutine(clean());
    }

    private void Instance_onLoadedByBoth()
    {
        StartCoroutine(clean());
        // Both subscriptions are removed on the first call, so the handler cannot start clean
        // twice.
        PhotonManager.Instance.onLoadedByBoth -= Instance_onLoadedByBoth;
        PhotonManager.Instance.onOtherDisconnected -= Instance_onLoadedByBoth;
    }

    IEnumerator clean()
    {
        Resources.UnloadAsset(_backgroundImage.sprite);

        yield return new WaitForEndOfFrame();

        // Destroy takes effect at the end of the frame, so the startGame call below still runs.
        Destroy(gameObject);
        Manager.Instance.startGame();
    }

    #region PROGRESS
    /// <summary>
    /// Sets the target progress if it is higher than the current one.
    /// </summary>
    public void SetProgress(float progress)
    {
        // Progress only moves forward. Equal or lower values are ignored, which also keeps the
        // easing timer from restarting.
        if (progress <= _progress) return;

        _startProgressTime = Time.unscaledTime;

        _progress = progress;
    }

    /// <summary>
    /// Sets the incremental step of the dot menu animation.
    /// </summary>
    private void SetDots()
    {
        _currentDots++;

        // The counter cycles from 0 to 5 and then back to -1. Since the label shows one dot more
        // than the counter, it shows 1 to 6 dots and then none.
        if (_currentDots > _maxDots)
            _currentDots = -1;

        string step = string.Empty;

        for (int i = 0; i < _currentDots + 1; i++)
        {
            step += ".";
        }

        _loadingText.text = "加载中" + step;
    }
    #endregion

    public void Remove()
    {
        
    }

    void Update()
    {
        if (_progress < 1)
        {
            _currentDotTime -= Time.unscaledDeltaTime;
            if (_currentDotTime <= 0)
            {
                _currentDotTime = _loadingTextDotsTime;
                SetDots();
            }
        }
        else if (_loadingText.enabled)
        {
            _loadingText.enabled = false;
            _tapText.enabled = true;
        }

        // The lerp factor grows with the time since the target last changed, so the slider always
        // catches up. At _progressSpeed 0.2 the factor reaches 1 five seconds after the last
        // SetProgress.
        _currentProgress = Mathf.Lerp(_currentProgress, _progress, (Time.unscaledTime - _startProgressTime) * _progressSpeed);
        _loadingSlider.value = _currentProgress;

        // The gradient is sampled at the eased value, so the colour follows the slider, not the
        // raw load progress.
        _progressImage.color = _progressColors.Evaluate(_currentProgress);
    }
}
