/*
 * Moves a camera into a scope container with a per-frame lerp, and moves it back under its saved
 * parent on exit. The scope visuals appear only once the camera has settled. Scope stops any
 * running move before starting a new one, so a later call replaces an unfinished move. Entering is
 * refused unless the manager's camera mode is Fps. ResetScope stops the move and hides the visuals
 * but leaves the camera where it is.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Scoper : MonoBehaviour {

    [SerializeField] private Transform _cameraContainer;
    [SerializeField] private float _scopeSpeed = 10;
    [SerializeField] private GameObject _visuals;
    private Transform _originalCameraContainer;

    private bool _scoping;

    public bool Scoping {
        get {
            return _scoping;
        }
    }

    void Awake () {
        if(_visuals) {
            _visuals.SetActive(false);
        }
    }

    public void ResetScope() {
        StopAllCoroutines();
        _scoping = false;

        if (_visuals) {
            _visuals.SetActive(false);
        }
    }

    public void Scope(Transform camera, bool scope) {

        if(scope && Manager.Instance.CameraMode != Manager.cameraMode.Fps) {
            return;
        }

        // Stopping first keeps an enter and an exit from moving the same camera in the same
        // frames.
        StopAllCoroutines();

        if (scope) {
            // The parent is saved here so that exitScope can put the camera back under it. A camera
            // already in the scope container keeps the parent saved before.
            if (camera.parent != _cameraContainer)
                _originalCameraContainer = camera.parent;
            StartCoroutine(enterScope(camera));
            // _scoping turns true at once, before the camera has reached the container.
            _scoping = true;
        }
        else {
            StartCoroutine(exitScope(camera));
            _scoping = false;
        }
    }

    IEnumerator enterScope(Transform camera) {
        camera.SetParent(_cameraContainer);

        // Each frame covers a share Time.deltaTime * _scopeSpeed of the remaining offset, about a
        // sixth at 60 fps and speed 10. The loop tests only position, so once within 0.1 units
        // both position and rotation snap to exact values.
        while( camera.localPosition.magnitude > 0.1f ) {
            camera.localPosition = Vector3.Lerp(camera.localPosition, Vector3.zero, Time.deltaTime * _scopeSpeed);
            camera.localRotation = Quaternion.Lerp(camera.localRotation, Quaternion.identity, Time.deltaTime * _scopeSpeed);

            yield return null;
        }

        camera.localPosition = Vector3.zero;
        camera.localRotation = Quaternion.identity;

        if (_visuals) {
            _visuals.SetActive(true);
        }

        yield break;
    }

    IEnumerator exitScope(Transform camera) {
        if (_visuals) {
            _visuals.SetActive(false);
        }

        // Without an earlier enter there is no parent to go back to.
        if (!_originalCameraContainer)
            yield break;

        camera.SetParent(_originalCameraContainer);

        // The same approach runs toward the old parent's origin, so the camera ends at that
        // parent's zero local position with identity rotation.
        while (camera.localPosition.magnitude > 0.1f) {
            camera.localPosition = Vector3.Lerp(camera.localPosition, Vector3.zero, Time.deltaTime * _scopeSpeed);
            camera.localRotation = Quaternion.Lerp(camera.localRotation, Quaternion.identity, Time.deltaTime * _scopeSpeed);

            yield return null;
        }

        camera.localPosition = Vector3.zero;
        camera.localRotation = Quaternion.identity;

        yield break;
    }

}
