/*
 * Turns a LineRenderer on each time the object is enabled and turns it off once _disableTime
 * seconds have passed; the timer keeps falling after that with no further effect.
 */
using UnityEngine;

public class AutoDisable : MonoBehaviour
{
    [SerializeField] private float _disableTime;
    private float _currentTime;
    [SerializeField] private LineRenderer _lineRenderer;

    void OnEnable()
    {
        _lineRenderer.enabled = true;
        _currentTime = _disableTime;
    }

    void Update()
    {
        _currentTime -= Time.deltaTime;
        if (_currentTime <= 0f)
        {
            _lineRenderer.enabled = false;
        }
    }
}
