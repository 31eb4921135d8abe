// Stand-in for Mesh Baker: a team's baker keeps its objects and turns their own renderers off.
using System.Collections.Generic;
using UnityEngine;

namespace DigitalOpus.MB.Core
{
    [System.Serializable]
    public class TextureBakeResults
    {
        public Material resultMaterial;
    }

    public class MB3_MultiMeshBaker : MonoBehaviour
    {
        public TextureBakeResults textureBakeResults = new TextureBakeResults();

        public List<GameObject> Objects { get; } = new List<GameObject>();

        // The game never deletes (delete is null).
        public void AddDeleteGameObjects(GameObject[] add, GameObject[] delete, bool disableRendererInSource)
        {
            foreach (GameObject o in add)
            {
                if (!Objects.Contains(o)) Objects.Add(o);
                if (disableRendererInSource)
                    foreach (Renderer r in o.GetComponents<Renderer>()) r.enabled = false;
            }
        }

        // Drops the objects destroyed since.
        public void Apply() => Objects.RemoveAll(o => o == null);
    }
}
