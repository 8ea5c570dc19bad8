/*
 * Runs a floor-tile sequence puzzle. Each tile has a pressNum, and the player must step on tiles
 * in order 1..totalSequence, wrapping back to 1, and may be limited to the current tile's
 * nearbyAllowed list. The static currStep holds the tile the player is on, and each tile's
 * previousBaldosa points back along the path walked, forming a chain used for recoloring and
 * backtracking. OnTriggerEnter checks each step with ValueInRange, NearBaldosa and IsPreviousTo,
 * then recolors the current, previous and earlier tiles. A wrong step triggers the fall, respawns
 * the player at the checkpoint and clears the whole chain.
 */
using System.Collections.Generic;

using UnityEngine;

public class BaldosasTrap : MonoBehaviour
{
    /// <summary>
    /// Highest press number in the sequence; the expected number wraps back to 1 after it.
    /// </summary>
    public int totalSequence = 3;
    /// <summary>
    /// Position of this tile in the sequence; 0 marks a tile that clears the puzzle without a
    /// penalty.
    /// </summary>
    public int pressNum = 1;

    public Renderer render;
    public string colorProperty = "_Color";
    public Color alternativeColor = Color.blue;
    public Color currentColor = Color.green;
    public Color previousColor = Color.magenta;

    /// <summary>
    /// Tiles that may be stepped on after this one; an empty array allows any tile.
    /// </summary>
    public BaldosasTrap[] nearbyAllowed;

    private Color origColor;
    private Color targetColor;
    private Color lastColor;
    private bool changingColor = false;
    private float changeColorDuration = 0.5f;
    private float changeColorStartedAt;

    /// <summary>
    /// Shared by every tile: the tile currently stood on, or null when no sequence is in progress.
    /// </summary>
    public static BaldosasTrap currStep = null;
    /// <summary>
    /// Tile stepped on before this one; following these links walks the path backwards until it
    /// ends at null.
    /// </summary>
    private BaldosasTrap previousBaldosa = null;

    protected LevelEnemies lvlEnemies;
    protected MouseCamera cam;
    protected PlayerBehaviour pBehaviour { get { return lvlEnemies.PlayerGObj.GetComponent<PlayerBehaviour>(); } }

    private void Start()
    {
        lvlEnemies = LevelEnemies.GetLevelEnemies();

        cam = Camera.main.GetComponent<MouseCamera>();
        if (render != null)
        {
            origColor = render.material.GetColor(colorProperty);
        }
    }

    /// <summary>
    /// Walks the chain backwards, restoring each tile's color and breaking each link, so the whole
    /// path returns to its original state.
    /// </summary>
    public void Reset()
    {
        if (previousBaldosa != null)
        {
            previousBaldosa.Reset();
            previousBaldosa = null;
        }
        RestoreColor();
    }

    /// <summary>
    /// Restores colors from this tile backwards until newCurrent is reached, leaving newCurrent and
    /// the tiles before it untouched; links are kept so the earlier path survives backtracking.
    /// </summary>
    private void RestoreUntil(BaldosasTrap newCurrent)
    {
        if (newCurrent != this)
        {
            RestoreColor();
            if (previousBaldosa != null)
            {
                previousBaldosa.RestoreUntil(newCurrent);
            }
        }
    }

    public void OnTriggerEnter(Collider c)
    {
        if (currStep != this && AcceptedTag(c.transform))
        {
            // A pressNum 0 tile ends any sequence in progress without triggering the fall.
            if (pressNum == 0)
            {
                if (currStep != null)
                {
                    currStep.Reset();
                }
                currStep = null;
                return;
            }
            // Stepping back onto a tile already in the chain is allowed whatever its number or
            // neighbours.
            bool prevIsPreviousBaldosa = IsPreviousTo(currStep, this);
            // && binds tighter than ||, so this reads as (right number and allowed neighbour) or
            // backtracking.
            if (ValueInRange() && NearBaldosa() || prevIsPreviousBaldosa)
            {
                if (currStep != null)
                {
                    if (prevIsPreviousBaldosa)
                    {
                        // Backtracking: tiles after this one lose their color, and this tile's own
                        // predecessor is shown as previous again.
                        currStep.RestoreUntil(this);
                        if (previousBaldosa != null)
                        {
                            previousBaldosa.SetPreviousColor();
                        }
                    }
                    else
                    {
                        // Forward step: the old current becomes this tile's predecessor and the
                        // one before it gets the alternative color, so after stepping on tiles 1,
                        // 2, 3 tile 3 is current, 2 is previous and 1 is alternative.
                        previousBaldosa = currStep;
                        previousBaldosa.SetPreviousColor();
                        if (previousBaldosa.previousBaldosa != null)
                        {
                            previousBaldosa.previousBaldosa.AlternativeColor();
                        }
                    }
                }
                currStep = this;
                currStep.CurrentColor();
            }
            else
            {
                // The fall flag stops a second failure sequence from starting while one is
                // running.
                if (!FallTrigger.fallTriggered.triggered)
                {
                    FallTrigger.fallTriggered.TriggerFall(true);
                    StartCoroutine(PagesNCheckPoint());
                }
            }
        }
    }

    /// <summary>
    /// Starts a blend from the material's present color to newColor and restarts the timer, so a
    /// call made mid-blend continues from the partly blended color.
    /// </summary>
    void SetColor(Color newColor)
    {
        if (render != null)
        {
            lastColor = render.material.GetColor(colorProperty);
            targetColor = newColor;
            changeColorStartedAt = Time.time;
            if (!changingColor)
            {
                StartCoroutine(ChangeColor());
            }
        }
    }

    /// <summary>
    /// Blends once per frame over changeColorDuration; 0.25 s into the 0.5 s blend the color is
    /// halfway between lastColor and targetColor.
    /// </summary>
    System.Collections.IEnumerator ChangeColor()
    {
        do
        {
            yield return 0;
            render.material.SetColor(colorProperty, Color.Lerp(lastColor, targetColor, (Time.time - changeColorStartedAt) / changeColorDuration));
        }
        while (Time.time < changeColorStartedAt + changeColorDuration);
        changingColor = false;
    }

    public void CurrentColor()
    {
        SetColor(currentColor);
    }
    public void RestoreColor()
    {
        SetColor(origColor);
    }
    public void SetPreviousColor()
    {
        SetColor(previousColor);
    }
    public void AlternativeColor()
    {
        SetColor(alternativeColor);
    }

    /// <summary>
    /// Follows the chain from prev recursively; returns true if current appears anywhere behind
    /// prev, not counting prev itself.
    /// </summary>
    bool IsPreviousTo(BaldosasTrap prev, BaldosasTrap current)
    {
        if (prev == null)
        {
            return false;
        }
        if (prev.previousBaldosa == current)
        {
            return true;
        }
        return IsPreviousTo(prev.previousBaldosa, current);
    }

    /// <summary>
    /// True when there is no current tile, when the current tile has no neighbour list, or when
    /// this tile is in that list.
    /// </summary>
    bool NearBaldosa()
    {
        if (currStep != null && currStep.nearbyAllowed.Length > 0)
        {
            foreach (BaldosasTrap allowed in currStep.nearbyAllowed)
            {
                if (allowed == this)
                {
                    return true;
                }
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// With no current tile only pressNum 1 can start. Otherwise the expected number is
    /// currStep.pressNum + 1, wrapping past totalSequence: with totalSequence 3 and the current
    /// tile at 3, the next tile must be 1.
    /// </summary>
    bool ValueInRange()
    {
        if (currStep == null && pressNum == 1)
        {
            return true;
        }
        if (currStep == null)
        {
            return false;
        }
        if (currStep == this)
        {
            return true;
        }
        if (currStep.previousBaldosa == this)
        {
            return true;
        }
        int nextStep = currStep.pressNum + 1;
        if (nextStep > totalSequence)
        {
            nextStep = 1;
        }
        if (pressNum != nextStep)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Failure sequence: takes player and camera control, plays the pages effect for 2.5 s,
    /// respawns at the checkpoint and fades back in, then clears the chain. The fall flag is
    /// released only at the end, so another failure can start only after this one finishes.
    /// </summary>
    System.Collections.IEnumerator PagesNCheckPoint()
    {
        lvlEnemies.StopControl();
        cam.GetCameraControl();
        pBehaviour.FadeState(false);
        yield return StartCoroutine(pBehaviour.PagesExplosion(true, 2.5f));
        pBehaviour.RestartAtCheckPoint();
        cam.RestoreCameraControl();
        pBehaviour.FadeState(true);
        pBehaviour.InstantFadeIn();
        if (currStep != null)
        {
            currStep.Reset();
        }
        yield return StartCoroutine(lvlEnemies.Fade(-1, 0, Color.black));
        currStep = null;
        lvlEnemies.RestoreControl();
        lvlEnemies.EnablePause();
        FallTrigger.fallTriggered.TriggerFall(false);
    }

    bool AcceptedTag(Transform son)
    {
        return son.CompareTag("Player");
    }
}
