using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShakeCamera : MonoBehaviour {

    private Transform _transform;
    [SerializeField] private Transform _cameraChild;
    float shakeAmount;
    float shakeDuration;
    float shakePercentage;
    float startAmount;
    float startDuration;
    bool isRunning;

    public bool smooth;
    public float smoothAmount = 5f;

    void Awake () {
        _transform = transform;
    }

    /// <summary>
    /// A call during a running shake restarts the strength and duration of that same coroutine
    /// instead of starting a second one.
    /// </summary>
    public void Shake(float amount, float duration) {
        shakeAmount = amount;
        startAmount = shakeAmount;
        shakeDuration = duration;
        startDuration = shakeDuration;

        if (!isRunning) {
            StartCoroutine(Shake());
        }
    }

    // Disabling stops the coroutine, so the next Shake starts a new one.
    void OnDisable () {
        isRunning = false;
    }

    IEnumerator Shake() {
        isRunning = true;

        while (shakeDuration > 0) {
            Vector3 rotationAmount = Random.insideUnitSphere * shakeAmount; //A Vector3 to add to the Local Rotation
            rotationAmount.z = 0; //Set the z of our Vector3 to 0 because we don't want our item to rotate on its z axis

            // The strength fades in a straight line, e.g. start 2s, 0.5s left gives 25% of
            // startAmount.
            shakePercentage = shakeDuration / startDuration; //Used to set the amount of shake (% * startAmount)
            shakeAmount = startAmount * shakePercentage;

            // Unscaled time lets the shake still run down while timeScale is 0.
            shakeDuration -= Time.unscaledDeltaTime;

            if (smooth) {
                _cameraChild.localRotation = Quaternion.Lerp(_cameraChild.localRotation, Quaternion.Euler(rotationAmount), Time.unscaledDeltaTime * smoothAmount);
            }
            else {
                _cameraChild.localRotation = Quaternion.Euler(rotationAmount);
            }

            yield return null;
        }
        // Clears the leftover tilt so the camera ends level.
        _cameraChild.localRotation = Quaternion.identity;
        isRunning = false;
    }
}
