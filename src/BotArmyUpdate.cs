using UnityEngine;

/// <summary>
/// Ai units moving on map.
/// </summary>
public class Grid
{
    /// <summary>
    /// The grid covers 20 cells of 20 units each, so coordinates from 0 to 399. Anything outside
    /// that range gives an index outside the cells array.
    /// </summary>
    public const int NUM_CELLS = 20;
    public const int CELL_SIZE = 20;

    /// <summary>
    /// Each cell holds the head of a doubly linked list of units. null means the cell is empty.
    /// </summary>
    Unit[,] cells = new Unit[NUM_CELLS, NUM_CELLS];

    /// <summary>
    /// Creates an empty grid.
    /// </summary>
    public Grid()
    {
        for (int x = 0; x < NUM_CELLS; x++)
        {
            for (int y = 0; y < NUM_CELLS; y++)
            {
                cells[x, y] = null;
            }
        }
    }

    /// <summary>
    /// Adds another unit to grid.
    /// </summary>
    /// <param name="unit"></param>
    public void Add(Unit unit)
    {
        // determine which grid cell it's in
        int cellX = unit.X / CELL_SIZE;
        int cellY = unit.Y / CELL_SIZE;

        // add to the front of list for the cell it's in
        unit.Prev = null;
        unit.Next = cells[cellX, cellY];
        cells[cellX, cellY] = unit;

        if (unit.Next != null)
        {
            unit.Next.Prev = unit;
        }
    }

    /// <summary>
    /// Handle melee checks.
    /// </summary>
    public void HandleMelee()
    {
        for (int x = 0; x < NUM_CELLS; x++)
        {
            for (int y = 0; y < NUM_CELLS; y++)
            {
                HandleCell(cells[x, y]);
            }
        }
    }

    /// <summary>
    /// Iterate through each pair of units to handle melee.
    /// </summary>
    /// <param name="unit"></param>
    void HandleCell(Unit unit)
    {
        while (unit != null)
        {
            // Pairs each unit only with the units after it, so every pair is handled once and a
            // unit is never paired with itself.
            Unit other = unit.Next;

            while (other != null)
            {
                // units on the same position fight
                if (unit.X == other.X && unit.Y == other.Y)
                {
                    HandleAttack(unit, other);
                }

                other = other.Next;
            }

            unit = unit.Next;
        }
    }

    void HandleAttack(Unit unit, Unit other)
    {
    }

    /// <summary>
    /// When units move, their cells need to be updated.
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public void Move(Unit unit, int x, int y)
    {
        // if the unit's cell has changed, relocate it
        int oldCellX = unit.X / CELL_SIZE;
        int oldCellY = unit.Y / CELL_SIZE;
        int cellX = x / CELL_SIZE;
        int cellY = y / CELL_SIZE;

        unit.X = x;
        unit.Y = y;

        // A move inside the same cell keeps the unit's place in its list.
        if (oldCellX == cellX && oldCellY == cellY)
        {
            return;
        }

        // remove unit from current list
        if (unit.Prev != null)
        {
            unit.Prev.Next = unit.Next;
        }

        if (unit.Next != null)
        {
            unit.Next.Prev = unit.Prev;
        }

        // if it's the head of a list, remove it
        if (cells[oldCellX, oldCellY] == unit)
        {
            cells[oldCellX, oldCellY] = unit.Next;
        }

        // Add resets Prev and Next, so the stale links from the old list are dropped.
        Add(unit);
    }

    /// <summary>
    /// Handle melee between `unit` and every unit in `other`'s list
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="other"></param>
    void HandleUnit(Unit unit, Unit other)
    {
        while (other != null)
        {
            // Distance returns the squared length, so this compares it with 50 itself. That is a
            // radius of about 7 units, not 50.
            if (Distance(unit, other) < Unit.ATTACK_DISTANCE)
            {
                HandleAttack(unit, other);
            }

            other = other.Next;
        }
    }

    /// <summary>
    /// Handle melee between every unit in the cell and every unit in an adjacent cell
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    void HandleCell(int x, int y)
    {
        Unit unit = cells[x, y];
        while (unit != null)
        {
            // handle other units in the cell
            HandleUnit(unit, unit.Next);

            // try the other 4 adjacent cells, along with this one
            if (x > 0 && y > 0)
            {
                HandleUnit(unit, cells[x - 1, y - 1]);
            }

            if (x > 0)
            {
                HandleUnit(unit, cells[x - 1, y]);
            }

            if (y > 0)
            {
                HandleUnit(unit, cells[x, y - 1]);
            }

            if (x > 0 && y < NUM_CELLS - 1)
            {
                HandleUnit(unit, cells[x - 1, y + 1]);
            }

            unit = unit.Next;
        }
    }

    /// <summary>
    /// Squared distance between two units.
    /// </summary>
    /// <param name="unit"></param>
    /// <param name="other"></param>
    /// <returns></returns>
    float Distance(Unit unit, Unit other)
    {
        return Vector2.SqrMagnitude(new Vector2(unit.X, unit.Y) - new Vector2(other.X, other.Y));
    }
}

public class Unit
{
    /// <summary>
    /// Attack distance that pops an attack.
    /// </summary>
    public static int ATTACK_DISTANCE = 50;

    public int X;
    public int Y;
    

    public Grid Grid;
    public Unit Prev;
    public Unit Next;
    public SwarmController Swarm;

    /// <summary>
    /// Create a new Unit and add it to the grid at the given grid cell.
    /// </summary>
    /// <param name="grid"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public Unit(Grid grid, int x, int y)
    {
        X = x;
        Y = y;

        this.Grid = grid;

        Prev = null;
        Next = null;

        // The unit adds itself to the grid when it is built. Its first cell comes from the
        // starting x and y.
        grid.Add(this);
    }

    public void Move(int x, int y)
    {
        Grid.Move(this, x, y);
    }
}

public class Attacker
{
    public int Id;
    public SwarmController Swarm;
    public float LastAttackTime;
    public float Distance;
    public float DangerLevel;
}
