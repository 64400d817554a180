/*
 * Spawns squareCount copies of squarePrefab at random points in the ring between innerRadius and
 * outerRadius around circleCenter, giving each a random direction at squareSpeed; after that, only
 * the physics engine moves them. The scene view shows the two radii as red and green wire circles.
 */
using System.Collections.Generic;
using UnityEngine;

public class SquareMovement : MonoBehaviour
{
    [SerializeField] private Rigidbody2D squarePrefab;
    [SerializeField] private Transform circleCenter;
    [SerializeField] private float outerRadius = 5.0f;
    [SerializeField] private float innerRadius = 1.0f;
    [SerializeField] private float squareSpeed = 2.0f;
    [SerializeField] private int squareCount = 5; // Number of squares

    private List<Rigidbody2D> squares = new List<Rigidbody2D>();

    void Start()
    {
        SpawnSquares();
    }

    private void SpawnSquares()
    {
        for (int i = 0; i < squareCount; i++)
        {
            Vector2 spawnOffset;
            do
            {
                // Redraws until the point lies outside the inner circle, so innerRadius must stay
                // below outerRadius or this loop never ends.
                spawnOffset = Random.insideUnitCircle * outerRadius;
            } while (spawnOffset.magnitude < innerRadius);

            Rigidbody2D square = Instantiate(squarePrefab, circleCenter.position + new Vector3(spawnOffset.x, spawnOffset.y, 0), Quaternion.identity);
            squares.Add(square);

            // Add random initial velocity
            Vector2 direction = Random.insideUnitCircle.normalized;
            square.velocity = direction * squareSpeed;
        }
    }

    private void Update()
    {
        
    }

    void OnDrawGizmos()
    {
        if (circleCenter != null)
        {
            // Draw the outer radius
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(circleCenter.position, outerRadius);

            // Draw the inner radius
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(circleCenter.position, innerRadius);
        }
    }
}
