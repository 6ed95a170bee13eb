/*
 * Keeps a grid of explored flags over the X and Z extent of a bounds box, ignoring height. Any
 * position maps to a cell index, so AddPosition marks a cell and CheckPosition reads it.
 */
using UnityEngine;

namespace rpg.game
{
    /// <summary>
    /// Explored cells of a location's grid; positions outside the grid count as its nearest edge cell.
    /// </summary>
    public class FogOfWarData
    {
        float m_minX;
        float m_minZ;
        bool[] m_explored;

        public float cellSize { get; private set; }
        public int sizeX { get; private set; }
        public int sizeY { get; private set; }

        public FogOfWarData(Bounds bounds, float cellSize)
        {
            this.cellSize = cellSize;
            m_minX = bounds.min.x;
            m_minZ = bounds.min.z;
            // Cells per axis are rounded up and never fewer than 1. For example, a 10-unit width
            // with cellSize 3 gives Ceiling(3.33) = 4 cells.
            sizeX = Mathf.Max(1, (int) System.Math.Ceiling(bounds.size.x / cellSize));
            sizeY = Mathf.Max(1, (int) System.Math.Ceiling(bounds.size.z / cellSize));
            m_explored = new bool[sizeX * sizeY];
        }

        public bool CheckPosition(Position p)
        {
            return m_explored[CellIndex(p)];
        }

        public void AddPosition(Position p)
        {
            m_explored[CellIndex(p)] = true;
        }

        int CellIndex(Position p)
        {
            // The grid's y axis is world Z. The cells are stored row by row, so cell (x, y) sits
            // at y * sizeX + x. For example, with sizeX 4, cell (2, 1) is at index 6.
            int x = Mathf.Clamp(Mathf.FloorToInt((p.x - m_minX) / cellSize), 0, sizeX - 1);
            int y = Mathf.Clamp(Mathf.FloorToInt((p.z - m_minZ) / cellSize), 0, sizeY - 1);
            return y * sizeX + x;
        }
    }
}
