/*
 * Snapshot of a level in play: level number, cell strength range, the player's ball count and
 * position, and one SavedObject per active grid item. Assigning it to PlayerData.SavedState raises
 * OnSave, which writes it to disk.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SavedState
{
    public int level;

    public int minCellStrength;
    public int maxCellStrength;

    public int playerBalls;
    public Vector3 playerPosition;

    public List<SavedObject> gridObjects = new List<SavedObject>();


    public SavedState() { }

    public SavedState(List<SavedObject> gridObjects, int level, int minCellStrength, int maxCellStrength, int playerBalls, Vector3 playerPosition)
    {
        this.gridObjects = gridObjects;
        this.minCellStrength = minCellStrength;
        this.maxCellStrength = maxCellStrength;
        this.level = level;
        this.playerBalls = playerBalls;
        this.playerPosition = playerPosition;
    }

    public SavedState(Transform grid, int level, int minCellStrength, int maxCellStrength, int playerBalls, Vector3 playerPosition)
    {
        // The field initializer has already made an empty list; the conversion appends to it and
        // returns that same list.
        gridObjects = ConvertChildrenToSavedObjects(grid);
        this.minCellStrength = minCellStrength;
        this.maxCellStrength = maxCellStrength;
        this.level = level;
        this.playerBalls = playerBalls;
        this.playerPosition = playerPosition;
    }

    /// <summary>
    /// Saves each active child at most once, checked as Cell, then CollectableBall, CollectableStar
    /// and SwitchingDirectionCell; other children are skipped and direction cells store amount 0.
    /// Calling this again on the same state appends the grid a second time.
    /// </summary>
    public List<SavedObject> ConvertChildrenToSavedObjects(Transform grid)
    {
        for (int i = 0; i < grid.childCount; i++)
        {
            Transform child = grid.GetChild(i);
            // If the grid itself is inactive, every child is skipped.
            if (!child.gameObject.activeInHierarchy) continue;

            if (child.GetComponent<Cell>())
            {
                Cell cell = child.GetComponent<Cell>();
                gridObjects.Add(new SavedObject(cell.type, cell.Strength, cell.transform.position));
            }
            else if (child.GetComponent<CollectableBall>())
            {
                CollectableBall cell = child.GetComponent<CollectableBall>();
                gridObjects.Add(new SavedObject(cell.type, cell.amount, cell.transform.position));
            }
            else if (child.GetComponent<CollectableStar>())
            {
                CollectableStar cell = child.GetComponent<CollectableStar>();
                gridObjects.Add(new SavedObject(cell.type, cell.amount, cell.transform.position));
            }
            else if (child.GetComponent<SwitchingDirectionCell>())
            {
                SwitchingDirectionCell cell = child.GetComponent<SwitchingDirectionCell>();
                gridObjects.Add(new SavedObject(cell.type, 0, cell.transform.position));
            }
        }

        return gridObjects;
    }
}
