/*
 * Static warp state shared across the game: SetWarpTarget stores the destination, StartWarp
 * broadcasts the warp, and EndWarp announces a sector change carrying warpSector. EnableWarp shows
 * or hides the gate object that WarpGate registered.
 */
using UnityEngine;
using Bingo;
using DG.Tweening;

public static class WarpPoint  {

    public static int warpSector;
    public static float warpDistance;
    public static GameObject gameObject;
    private static Transform parent;
    public static bool isWarping;

    public static float warpDuration = 5;

    public static void SetWarpTarget(int sector, float distance) {
        warpSector = sector;
        warpDistance = distance;
    }

    public static void StartWarp() {
        Debug.Log("Starting Warp");
        Messenger.Send<GameEventTags>(GameEventTags.ONWARP);
    }

    public static void EndWarp() {
        Messenger.Send<GameEventTags>(GameEventTags.ONCHANGESECTOR, warpSector);
    }
    
    public static void EnableWarp(bool value) {
        if(gameObject != null) {
            // The parent is captured once, on the first call, so hiding the gate later always
            // returns it to that parent.
            if (parent == null)
                parent = gameObject.transform.parent;
            gameObject.SetActive(value);
            if (value) {
                
                // While shown, the gate is detached to the scene root.
                gameObject.transform.SetParent(null);
            }else {
                gameObject.transform.SetParent(parent);
                Vector3 newPos = new Vector3(0, 0.75f, 0);
                // On hiding, it is placed at local position (0, 0.75, 0) under the stored parent.
                gameObject.transform.localPosition = newPos;
            }
        }
    }
}
