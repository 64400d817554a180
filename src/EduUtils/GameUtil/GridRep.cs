/*
 * Authors' library: a grid of scene objects read from the hierarchy. Each direct child is a row
 * (sibling order = row index x) and the row's direct children are its cells (column index y).
 */
using System;
using UnityEngine;
using EduUtils.Visual;

namespace EduUtils.GameUtil
{
    /// <summary>
    /// A cell address: x is the row, y the column.
    /// </summary>
    [Serializable]
    public struct GridPoint
    {
        public int x;
        public int y;

        public GridPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// One row of a jagged GameObject array, editable in the inspector.
    /// </summary>
    [Serializable]
    public class MultiDimensionalGameObjectArray
    {
        public GameObject[] elements = new GameObject[0];

        public int Length => elements.Length;

        public GameObject this[int index]
        {
            get => elements[index];
            set => elements[index] = value;
        }
    }

    /// <summary>
    /// One row of a jagged array of sprite sequences, editable in the inspector.
    /// </summary>
    [Serializable]
    public class MultiDimensionalSpriteArray
    {
        public ObjectSequence[] elements = new ObjectSequence[0];

        public int Length => elements.Length;

        public ObjectSequence this[int index]
        {
            get => elements[index];
            set => elements[index] = value;
        }
    }

    public class GridRep : MonoBehaviour
    {
        [NonSerialized] private MultiDimensionalGameObjectArray[] _rows;

        /// <summary>
        /// The number of rows.
        /// </summary>
        public int Length => Rows.Length;

        public int rows => Rows.Length;

        /// <summary>
        /// The number of cells in the first row.
        /// </summary>
        public int cols => Rows.Length > 0 ? Rows[0].Length : 0;

        public MultiDimensionalGameObjectArray this[int row] => Rows[row];

        /// <summary>
        /// The cell at point, or null outside the grid.
        /// </summary>
        public GameObject getChild(GridPoint point)
        {
            if (point.x < 0 || point.x >= Rows.Length || point.y < 0 || point.y >= Rows[point.x].Length)
            {
                return null;
            }
            return Rows[point.x][point.y];
        }

        public GridPoint getRandomPoint()
        {
            return new GridPoint(UnityEngine.Random.Range(0, rows), UnityEngine.Random.Range(0, cols));
        }

        private MultiDimensionalGameObjectArray[] Rows
        {
            get
            {
                if (_rows == null)
                {
                    _rows = new MultiDimensionalGameObjectArray[transform.childCount];
                    for (int x = 0; x < _rows.Length; x++)
                    {
                        Transform row = transform.GetChild(x);
                        _rows[x] = new MultiDimensionalGameObjectArray { elements = new GameObject[row.childCount] };
                        for (int y = 0; y < row.childCount; y++)
                        {
                            _rows[x][y] = row.GetChild(y).gameObject;
                        }
                    }
                }
                return _rows;
            }
        }
    }
}
