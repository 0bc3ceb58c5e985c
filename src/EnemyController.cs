/*
 * Spawns enemies from a pooled list in the model over each sector and keeps counters that game
 * events update. Awake subscribes to messenger events for overtakes, active-enemy changes and
 * kills. Initialize must run before those events or any spawning, because the handlers and spawn
 * logic use the cached in-game controller and ship transform. SpawnEnemy(true) raises the sector
 * cap and starts a coroutine that tries to show one enemy every few seconds. SpawnEnemy(false)
 * stops that coroutine and reads the current level as the next sector.
 */
using UnityEngine;
using System.Collections.Generic;
using Bingo;
using Bingo.Talrorex;
using Bingo.UIAnimation;

public class EnemyController : Controller<SonicSurge, EnemyModel, EnemyView>
{
    public float overtakeCount { get; set; }
    public float activeEnemyCount { get; set; }
    public float killedEnemyCount { get; set; }
    public float maxEnemyPerSector { get; set; }

    public float enemyCount { get; set; }

    private InGameStateMachineController ingameController;
    private Transform shipTransform;

    int currentSector;

    System.Collections.IEnumerator showEnemyCoroutine;
    bool hasSpawn;

    float deathTime = 20;
    float maxActiveEnemy = 8;

    public EnemyController()
    {}

    public override void Awake()
    {
        base.Awake();
        Messenger.AddListener<GameEventTags>(GameEventTags.UPDATEOVERTAKE, OnUpdateOvertake);
        Messenger.AddListener<GameEventTags>(GameEventTags.UPDATEACTIVEENEMY, OnUpdateActiveEnemy);
        Messenger.AddListener<GameEventTags>(GameEventTags.UPDATEKILLEDENEMY, OnUpdateKilledEnemy);
        showEnemyCoroutine = IShowEnemy();

    }

    /// <summary>
    /// Counts an overtake and asks the in-game controller to show the overtake status.
    /// </summary>
    private void OnUpdateOvertake(params object[] args)
    {
        overtakeCount++;
        ingameController.DisplayStatusInfo(PowerupType.Overtake);
    }

    /// <summary>
    /// Adds the signed delta in args[0] to the active count; args[0] must be a boxed float, since
    /// unboxing any other type throws.
    /// </summary>
    private void OnUpdateActiveEnemy(params object[] args)
    {
        activeEnemyCount = activeEnemyCount + (float)args[0];
    }

    /// <summary>
    /// args[0] must be a boxed Vector3, the position where the kill score is displayed.
    /// </summary>
    private void OnUpdateKilledEnemy(params object[] args)
    {
        killedEnemyCount++;
        ingameController.inGameStateController.DisplayEnemyScore((Vector3)args[0]);
    }

    public void Initialize()
    {
        model.LoadResources();

        ingameController = StateMachineController.current as InGameStateMachineController;
        shipTransform = ingameController.shipController.shipWorld;

        killedEnemyCount = 0;
        overtakeCount = 0;
        activeEnemyCount = 0;
        enemyCount = 0;

        currentSector = 1;
        // This is the base cap, and each SpawnEnemy(true) adds the current sector to it, so the
        // cap keeps growing: sector 1 gives 11, then sector 2 gives 13.
        maxEnemyPerSector = 10;

        maxActiveEnemy = 8;
    }

    public void SpawnEnemy(bool spawn)
    {
        if (spawn)
        {
            maxEnemyPerSector += currentSector;
            enemyCount = 0;
            StartCoroutine("IShowEnemy");
        }
        else
        {
            StopCoroutine("IShowEnemy");
            currentSector = ingameController.levelController.GetCurrentLevel();
        }

        // Runs after either branch, so a sector end or game over also reaches every pooled enemy.
        if (ingameController.onShowSectorInfo)
        {
            OnSectorEnd();
        }

        if (ingameController.IsGameOver)
        {
            DisableEnemy();
        }
    }

    System.Collections.IEnumerator IShowEnemy()
    {

        // Waits 2 s before the first spawn attempt, then tries once every 3 to 4 s until the game
        // ends or sector info shows.
        yield return new WaitForSeconds(2f);

        float spawnRate = 0;
        float currentSpawnTime = 0.10f;

        while (!ingameController.IsGameOver && !ingameController.onShowSectorInfo)
        {
            hasSpawn = false;
            yield return new WaitForSeconds(Random.Range(3f, 4f));

            if (!hasSpawn)
            {
                hasSpawn = true;
                currentSpawnTime += spawnRate;
                ShowEnemy(1);
            }
        }
    }

    void ShowEnemy(int count)
    {
        // Example: with enemyCount 11 and a cap of 11, no more enemies spawn this sector.
        if(enemyCount + count > maxEnemyPerSector)
        {
            return;
        }

        // Uses >=, so with maxActiveEnemy 8 and count 1, spawning stops once 7 enemies are active.
        if (activeEnemyCount + count >= maxActiveEnemy)
        {
            return;
        }

        // Counts are raised up front for the whole batch and lowered again for each pooled enemy
        // that is still in use.
        GameManager.enemyCount += count;
        enemyCount += count;

        for (int x = 0; x < count; x++)
        {
            // A used or still active enemy moves to the tail so the next call takes a different one.
            Enemy e = model.enemyList[0];
            if(e.enemyMesh.activeSelf && e.gameObject.activeSelf)
            {
                // Nothing spawns, so nothing is counted.
                GameManager.enemyCount--;
                enemyCount--;
            }
            else
            {
                e.gameObject.SetActive(true);
                e.Initialize(shipTransform, deathTime, currentSector);
            }

            model.enemyList.RemoveAt(0);
            model.enemyList.Add(e);
        }
    }

    void DisableEnemy()
    {
        for (int x = 0; x < model.enemyList.Count; x++)
        {
            model.enemyList[x].DisableEnemy();
        }
    }

    void OnSectorEnd()
    {
        for (int x = 0; x < model.enemyList.Count; x++)
        {
            model.enemyList[x].OnSectorEnd();
        }
    }

}
