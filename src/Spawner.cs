/*
 * At start, places copies of a prefab at even intervals along each chain of points, treating every
 * consecutive pair as a straight segment. The spawner then destroys itself a second later, while
 * the spawned copies remain.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public struct SpawnPointChain {
    public string name;
    public List<Transform> points;
}

public class Spawner : MonoBehaviour
{
    public Transform prefab;
    public float intervalDist = 1f;
    public List<SpawnPointChain> spawnPointChains;
    /// <summary>
    /// Records spawn positions so that shared chain endpoints and near-duplicates are skipped.
    /// </summary>
    private HashSet<Vector3> alreadySpawned = new HashSet<Vector3>();

    private void SpawnSegment(Vector3 from, Vector3 to) {
        int i = 0;
        Vector3 pos = from;
        Vector3 direction = (to - from).normalized;

        // Steps intervalDist from the start point while still within the segment's length, so the
        // end point is included only when the length is a whole multiple. For example, a length of
        // 2.5 with interval 1 places copies at 0, 1 and 2. The 1000-step cap bounds the loop when
        // the step makes no progress.
        while (isRoom(pos, from, to) && i < 1000) {
            PlacePrefab(pos);
            pos += direction * intervalDist;
            i++;
        }
    }

    private void PlacePrefab(Vector3 pos) {
        if (alreadySpawned.Contains(pos)) {
            return;
        }
        // Any earlier spawn within 0.5 units blocks this one, and the check scans every position
        // placed so far.
        if (alreadySpawned.Any(v => (v - pos).magnitude < 0.5f)) {
            return;
        }
        Instantiate(prefab, pos, Quaternion.identity);
        alreadySpawned.Add(pos);
    }


    private bool isRoom(Vector3 pos, Vector3 from, Vector3 to) {
        return (pos - from).magnitude <= (to - from).magnitude;
    }


    void Start() {
        foreach(var chain in spawnPointChains) {
            for (int i = 0; i < chain.points.Count; i++) {
                // Each point from the second onward is joined to the one before it, so a chain
                // with fewer than two points spawns nothing.
                if (i != 0) {
                    SpawnSegment(chain.points[i-1].position, chain.points[i].position);
                }
            }
        }
        Destroy(gameObject, 1);
    }
}
