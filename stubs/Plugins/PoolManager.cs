// Stand-in for PathologicalGames PoolManager: named pools that hide despawned instances and hand them out again.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPools Pools = new SpawnPools();
    }

    public class SpawnPools
    {
        readonly Dictionary<string, SpawnPool> _pools = new Dictionary<string, SpawnPool>();

        public SpawnPool this[string name] => _pools[name];

        // A pool dies with its scene; a dead one is dropped so the caller creates a fresh one.
        public bool TryGetValue(string name, out SpawnPool pool)
        {
            if (_pools.TryGetValue(name, out pool) && pool == null) _pools.Remove(name);
            return pool != null;
        }

        public SpawnPool Create(string name)
        {
            SpawnPool pool = new GameObject(name + "Pool").AddComponent<SpawnPool>();
            _pools[name] = pool;
            return pool;
        }
    }

    public class SpawnPool : MonoBehaviour
    {
        readonly Dictionary<Transform, Stack<Transform>> _free = new Dictionary<Transform, Stack<Transform>>();
        readonly Dictionary<Transform, Stack<Transform>> _freeOf = new Dictionary<Transform, Stack<Transform>>();

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            if (!_free.TryGetValue(prefab, out Stack<Transform> free)) _free[prefab] = free = new Stack<Transform>();
            Transform inst = null;
            while (inst == null && free.Count > 0) inst = free.Pop();
            if (inst == null)
            {
                inst = Instantiate(prefab, pos, rot, transform);
                _freeOf[inst] = free;
            }
            else
            {
                inst.position = pos;
                inst.rotation = rot;
            }
            // No message is sent to the instance, unlike PoolManager, which by default broadcasts
            // OnSpawned on spawn and OnDespawned on despawn.
            inst.gameObject.SetActive(true);
            return inst;
        }

        public void Despawn(Transform inst, float delay = 0f)
        {
            if (delay > 0f) StartCoroutine(DespawnLater(inst, delay));
            else Hide(inst);
        }

        IEnumerator DespawnLater(Transform inst, float delay)
        {
            yield return new WaitForSeconds(delay);
            Hide(inst);
        }

        void Hide(Transform inst)
        {
            if (inst == null || _freeOf[inst].Contains(inst)) return;
            inst.gameObject.SetActive(false);
            _freeOf[inst].Push(inst);
        }
    }
}
