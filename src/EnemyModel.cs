/*
 * Keeps a pool of maxEnemy inactive Enemy instances cloned from a Resources prefab and parented
 * under this object; reading enemyList fills the pool on first access.
 */
using Bingo;
using System.Collections.Generic;
using UnityEngine;

public class EnemyModel : Model {
    public int maxEnemy;
    private string path = "Prefabs/EnemyShip";
    private List<Enemy> _enemyList = new List<Enemy>();

    public List<Enemy> enemyList {
        get {
            if (_enemyList.Count == 0) {
                LoadResources();
            }
            return _enemyList;
        }
    }

    public void LoadResources() {
        // Loads only once; with maxEnemy 0 the list stays empty, and every read of enemyList calls
        // this again.
        if (_enemyList.Count > 0) return;

        GameObject _enemyPrefab = Resources.Load<GameObject>(path);
        for (int a = 0; a < maxEnemy; a++) {
            GameObject instance = Instantiate(_enemyPrefab);
            instance.transform.SetParent(transform);
            instance.transform.localPosition = Vector3.zero;
            instance.SetActive(false);
            _enemyList.Add(instance.GetComponent<Enemy>());
        }
    }
}
