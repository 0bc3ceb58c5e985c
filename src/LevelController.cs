using UnityEngine;
using Bingo;

/// <summary>
/// Runs the sector progression of a run: the sector changes at an exit point or a warp, and the
/// level pattern changes at each pattern trigger.
/// </summary>
public class LevelController : Controller<SonicSurge, LevelModel, LevelView>
{
    public override void Awake()
    {
        base.Awake();

        Messenger.AddListener<GameEventTags>(GameEventTags.ONCHANGESECTOR, OnChangeSector);
        Messenger.AddListener<GameEventTags>(GameEventTags.ONCHANGEPATTERN, OnChangePattern);
    }

    public void Initialize(Transform ship)
    {
        view.Initialize(model, ship);
    }

    public int GetCurrentLevel()
    {
        return model.sector;
    }

    /// <summary>
    /// An exit point sends no arguments and moves on to the next sector; a warp sends the sector
    /// it lands in (args[0], an int).
    /// </summary>
    void OnChangeSector(params object[] args)
    {
        if (args.Length > 0)
        {
            view.ChangeSector((int)args[0]);
        }
        else
        {
            view.ChangeSector();
        }
    }

    void OnChangePattern(params object[] args)
    {
        view.OnChangeLevel();
    }
}
