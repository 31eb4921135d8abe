/*
 * Fires one projectile from a randomly chosen point whenever a countdown of _rate seconds runs
 * out. The countdown is driven by outside ManageUpdate calls, not by Unity's Update. The shot's
 * rotation is jittered through SyncedRandom. The projectile is either instantiated or spawned from
 * a pool named after the prefab, depending on the game setup's Pooling flag.
 */
using UnityEngine;
using PathologicalGames;

public class Shooter : MonoBehaviour {
    [SerializeField] private Transform[] _points;
    [SerializeField] private float _rate = 1f;
    [SerializeField] private Projectile _projectile;
    private float _currentRate;
    [SerializeField] private LayerMask _targetsLayer;
    [SerializeField] private float _damage;
    [SerializeField] private float _projectileLifeTime;
    [SerializeField] private float _knockbackForce;
    [SerializeField] [Range(0,1)] private float _accuracy = 1;

    void Start () {
        _currentRate = _rate;
    }

    Transform Spawn(GameObject gameobject, Vector3 position, Quaternion rotation) {
        SpawnPool pool;
        // The pool named after the prefab is created on the first shot, and later shots reuse it.
        if (!PoolManager.Pools.TryGetValue(gameobject.name, out pool)) {
            pool = PoolManager.Pools.Create(gameobject.name);
        }

        return pool.Spawn(gameobject.transform, position, rotation);
    }

    public void ManageUpdate() {
        _currentRate -= Time.deltaTime;

        if(_currentRate <= 0) {

            // The countdown restarts at the full rate instead of carrying over the overshoot, so
            // one call fires at most one shot.
            _currentRate = _rate;

            Transform point = _points[SyncedRandom.Range(0, _points.Length)];

            Projectile projectile = null;

            float inaccuracy = 1 - _accuracy;
            Quaternion pr = point.rotation;

            // Each quaternion component shifts by up to 1 - _accuracy. With _accuracy 0.9 that is
            // ±0.1 per component, and with _accuracy 1 there is no jitter.
            pr.w += SyncedRandom.Range(-inaccuracy, inaccuracy);
            pr.x += SyncedRandom.Range(-inaccuracy, inaccuracy);
            pr.y += SyncedRandom.Range(-inaccuracy, inaccuracy);
            pr.z += SyncedRandom.Range(-inaccuracy, inaccuracy);

            if (!Manager.Instance.GameSetup.Pooling) {
                projectile = Instantiate(_projectile, point.position, pr);
            }
            else {
                projectile = Manager.Instance.GetProjectile(Spawn(_projectile.gameObject, point.position, pr));
                projectile.Setup(_projectile.name);
            }

            projectile.Shoot(_targetsLayer, _damage, _projectileLifeTime, _knockbackForce);
        }
    }

    void OnDrawGizmos () {
        if(_points != null) {
            Gizmos.color = Color.yellow;

            for (int i = 0; i < _points.Length; i++) {
                if (_points[i]) {
                    Gizmos.DrawSphere(_points[i].position, 0.5f);
                }
            }
        }
    }
}
