/*
 * Builds a random path of cells that starts in a random row of column 0 and moves only down or
 * right until it reaches the bottom-right cell. Each path cell gets shape index 0 where the path
 * goes straight through and index 1 where it turns. Every path pipe gets a random rotation, so the
 * player has to turn them into place. Cells off the path get a random shape and rotation. The
 * start cell is returned so the game can place its start collider there.
 */
using System.Collections.Generic;
using UnityEngine;
using EduUtils.GameUtil;

namespace Games.cap7.cap7game1
{
    public class PipePathGenerator : MonoBehaviour
    {
        [SerializeField] private GridRep gridRep;

        public GridPoint Generate()
        {
            Debug.Log("Generating path");

            List<(int row, int col)> generatedPath = GenerateRandomPath(gridRep.rows, gridRep.cols);

            foreach ((int row, int col) in generatedPath)
            {
                GridPoint point = new GridPoint(row, col);
                Pipe pipe = gridRep.getChild(point).GetComponent<Pipe>();

                // Path pipes are scrambled too, so the right shapes are in place but not the right
                // angles.
                pipe.SetRandomRotation();
                pipe.GetComponent<SpriteRenderer>();
            }

            // The last cell is skipped here and handled after the loop.
            for (int i = 0; i < generatedPath.Count - 1; i++)
            {
                (int row, int col) current = generatedPath[i];
                GridPoint currentGridPoint = new GridPoint(current.row, current.col);
                Pipe currentPipe = gridRep.getChild(currentGridPoint).GetComponent<Pipe>();

                if (i > 0)
                {
                    (int row, int col) prev = generatedPath[i - 1];
                    (int row, int col) next = generatedPath[i + 1];

                    // A step counts as horizontal when the column changes. Index 1 is chosen only
                    // when the direction changes across this cell. For example, prev (2,0),
                    // current (2,1), next (3,1) gives horizontal then vertical, so index 1.
                    bool prevHorizontal = prev.col != current.col; // previous is horizontal
                    bool nextVertical = current.col == next.col; // next is vertical

                    if (prevHorizontal && nextVertical)
                    {
                        currentPipe.SetCurrentPipeIndex(1);
                    }
                    else
                    {
                        bool prevVertical = prev.col == current.col; // previous is vertical
                        bool nextHorizontal = current.col != next.col; // next is horizontal

                        if (prevVertical && nextHorizontal)
                        {
                            currentPipe.SetCurrentPipeIndex(1);
                        }
                        else
                        {
                            // Both steps go the same way, so the straight index 0 is used.
                            currentPipe.SetCurrentPipeIndex(0);
                        }
                    }
                }

                if (i == 0)
                {
                    (int row, int col) next = generatedPath[i + 1];

                    // The entry into the first cell is treated as horizontal, so leaving to the
                    // right keeps index 0, and going down is a turn.
                    bool nextHorizontal = next.row == current.row; // next is horizontal

                    // index 0 if the next is horizontal, index 1 if it is not
                    currentPipe.SetCurrentPipeIndex(nextHorizontal ? 0 : 1);
                }
            }

            (int row, int col) last = generatedPath[generatedPath.Count - 1];
            int lastPipeX = last.row; // The row
            int lastPipeY = last.col; // The column

            (int row, int col) secondLastPipe = generatedPath[generatedPath.Count - 2];
            int secondLastPipeX = secondLastPipe.row;
            int secondLastPipeY = secondLastPipe.col;

            GridPoint lastGridPoint = new GridPoint(lastPipeX, lastPipeY);
            Pipe lastPipe = gridRep.getChild(lastGridPoint).GetComponent<Pipe>();

            // The exit is treated as horizontal, so arriving from the left keeps index 0, and
            // arriving from above is a turn, index 1.
            if (secondLastPipeY != lastPipeY)
            {
                // index 0 if previous pipe is horizontal, index 1 if it is not
                lastPipe.SetCurrentPipeIndex(0);
            }
            else if (secondLastPipeX != lastPipeX)
            {
                lastPipe.SetCurrentPipeIndex(1);
            }

            RandomizeOtherPipes(generatedPath);

            return new GridPoint(generatedPath[0].row, generatedPath[0].col);
        }

        private void RandomizeOtherPipes(List<(int row, int col)> toIgnorePipesList)
        {
            for (int i = 0; i < gridRep.rows; i++)
            {
                for (int j = 0; j < gridRep.cols; j++)
                {
                    // Each cell is checked with a linear scan of the path list.
                    if (!toIgnorePipesList.Contains((i, j)))
                    {
                        GridPoint point = new GridPoint(i, j);
                        Pipe pipe = gridRep.getChild(point).GetComponent<Pipe>();

                        // Random.Range(0, 2) gives 0 or 1, the two shape indices.
                        pipe.SetCurrentPipeIndex(Random.Range(0, 2));
                        pipe.SetRandomRotation();
                    }
                }
            }
        }

        // will return a list with tuples where each first is the row, the second the column
        private List<(int, int)> GenerateRandomPath(int rows, int cols)
        {
            List<(int, int)> path = new List<(int, int)>();

            // Start from a random row in the first column
            int currentRow = Random.Range(0, rows);
            int currentCol = 0;

            path.Add((currentRow, currentCol)); // Start point

            // Each pass moves exactly one step. The path therefore has
            // (rows-1-startRow)+(cols-1)+1 cells. For example, with 3 rows, 4 columns and a start
            // in row 1, the path has 5 cells.
            while (currentRow < rows - 1 || currentCol < cols - 1)
            {
                bool rowGoTo = false;
                if (currentRow < rows - 1)
                {
                    // In the last column, down is the only move left. Elsewhere a coin flip
                    // decides.
                    if (currentCol == cols - 1 || Random.Range(0, 2) == 0)
                    {
                        currentRow++;
                        rowGoTo = true;
                    }
                }

                // Moves right whenever it did not move down. In the last row, it always moves
                // right.
                if (!rowGoTo && currentCol < cols - 1)
                {
                    currentCol++;
                }

                path.Add((currentRow, currentCol));
            }

            return path;
        }
    }
}
