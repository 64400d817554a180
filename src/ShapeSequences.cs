/*
 * Holds the fixed shape-name tables for the sequence game and hands one out by sequence length and
 * set number. The constructor fills six 10-row tables once, in two lengths (4 and 5 columns) for
 * each of three sets. Set 1 uses only the four flat shapes, set 2 only the four solid shapes, and
 * set 3 mixes both. GetSequenceOfSet is the only way to reach them, since every table is private.
 */
using UnityEngine;

public class ShapeSequences
{
    //Defining sequences
    private string[,] Sequences4_1 { get; set; }
    /// <summary>
    /// Each table has 10 rows, one sequence per row, and as many columns as its length; in every
    /// row the last shape repeats the first.
    /// </summary>
    private string[,] Sequences5_1 { get; }
    private string[,] Sequences4_2 { get; }
    private string[,] Sequences5_2 { get; }
    private string[,] Sequences4Mixed { get; }
    private string[,] Sequences5Mixed { get; }

    /// <summary>
    /// Builds all six tables on construction, so each instance carries its own arrays. A shape may
    /// appear twice side by side, such as the doubled "cerc", so only the first and last elements
    /// are bound to match.
    /// </summary>
    public ShapeSequences()
    {
        // 4-element sequences for set 1
        Sequences4_1 = new string[,]
        {
            { "pătrat", "dreptunghi", "triunghi", "pătrat" },
            { "dreptunghi", "pătrat", "cerc", "dreptunghi" },
            { "triunghi", "cerc", "pătrat", "triunghi" },
            { "cerc", "pătrat", "dreptunghi", "cerc" },
            { "pătrat", "cerc", "triunghi", "pătrat" },
            { "dreptunghi", "triunghi", "pătrat", "dreptunghi" },
            { "cerc", "dreptunghi", "pătrat", "cerc" },
            { "triunghi", "pătrat", "dreptunghi", "triunghi" },
            { "pătrat", "triunghi", "cerc", "pătrat" },
            { "dreptunghi", "cerc", "triunghi", "dreptunghi" }
        };
        
        // 5-element sequences for set 1
        Sequences5_1 = new string[,]
        {
            { "pătrat", "dreptunghi", "cerc", "cerc", "pătrat" },
            { "dreptunghi", "pătrat", "cerc", "triunghi", "dreptunghi" },
            { "triunghi", "cerc", "pătrat", "dreptunghi", "triunghi" },
            { "cerc", "pătrat", "dreptunghi", "triunghi", "cerc" },
            { "pătrat", "cerc", "triunghi", "dreptunghi", "pătrat" },
            { "dreptunghi", "triunghi", "pătrat", "cerc", "dreptunghi" },
            { "cerc", "dreptunghi", "cerc", "triunghi", "cerc" },
            { "triunghi", "pătrat", "dreptunghi", "cerc", "triunghi" },
            { "pătrat", "triunghi", "triunghi", "dreptunghi", "pătrat" },
            { "dreptunghi", "cerc", "triunghi", "pătrat", "dreptunghi" }
        };

        // Define 4-element sequences for set 2
        Sequences4_2 = new string[,]
        {
            { "cub", "cuboid", "cilindru", "cub" },
            { "cuboid", "cub", "sferă", "cuboid" },
            { "cilindru", "sferă", "cub", "cilindru" },
            { "sferă", "cub", "cuboid", "sferă" },
            { "cub", "sferă", "cilindru", "cub" },
            { "cuboid", "cilindru", "cub", "cuboid" },
            { "sferă", "cuboid", "cilindru", "sferă" },
            { "cilindru", "cub", "cuboid", "cilindru" },
            { "cub", "cilindru", "sferă", "cub" },
            { "cuboid", "sferă", "cilindru", "cuboid" }
        };

        // Define 5-element sequences for set 2
        Sequences5_2 = new string[,]
        {
            { "cub", "cuboid", "cilindru", "sferă", "cub" },
            { "cuboid", "cub", "sferă", "cilindru", "cuboid" },
            { "cilindru", "sferă", "cuboid", "cub", "cilindru" },
            { "sferă", "cub", "cilindru", "cuboid", "sferă" },
            { "cub", "sferă", "cuboid", "cilindru", "cub" },
            { "cuboid", "cilindru", "cub", "sferă", "cuboid" },
            { "sferă", "cuboid", "cilindru", "cub", "sferă" },
            { "cilindru", "cub", "cuboid", "sferă", "cilindru" },
            { "cub", "cilindru", "sferă", "cuboid", "cub" },
            { "cuboid", "sferă", "cilindru", "cub", "cuboid" }
        };

        // Define 4-element sequences for mixed set
        Sequences4Mixed = new string[,]
        {
            { "cub", "triunghi", "cilindru", "cub" },
            { "cuboid", "sferă", "pătrat", "cuboid" },
            { "cilindru", "pătrat", "triunghi", "cilindru" },
            { "sferă", "cerc", "cuboid", "sferă" },
            { "cub", "pătrat", "cilindru", "cub" },
            { "cuboid", "cerc", "cerc", "cuboid" },
            { "sferă", "cub", "pătrat", "sferă" },
            { "cilindru", "triunghi", "sferă", "cilindru" },
            { "cub", "triunghi", "sferă", "cub" },
            { "cuboid", "cilindru", "cerc", "cuboid" }
        };

        // Define 5-element sequences for mixed set
        Sequences5Mixed = new string[,]
        {
            { "cub", "sferă", "triunghi", "pătrat", "cub" },
            { "cuboid", "cilindru", "pătrat", "sferă", "cuboid" },
            { "cilindru", "pătrat", "cuboid", "cuboid", "cilindru" },
            { "sferă", "cuboid", "cilindru", "cerc", "sferă" },
            { "cub", "sferă", "pătrat", "triunghi", "cub" },
            { "cuboid", "triunghi", "cub", "sferă", "cuboid" },
            { "cilindru", "cub", "triunghi", "triunghi", "cilindru" },
            { "sferă", "pătrat", "cuboid", "triunghi", "sferă" },
            { "cub", "cuboid", "sferă", "pătrat", "cub" },
            { "cilindru", "sferă", "cub", "pătrat", "cilindru" }
        };
    }

    /// <summary>
    /// Picks a table by set (1, 2 or 3) and length (4 or 5) and returns that stored array itself,
    /// not a copy, so writing into the result changes what later calls get. For example,
    /// GetSequenceOfSet(5, 3) gives the 10×5 mixed table, and a caller then picks one sequence by
    /// row index 0 to 9.
    /// </summary>
    public string[,] GetSequenceOfSet(int length, int set)
    {
        // The set is matched before the length, so GetSequenceOfSet(6, 4) throws the invalid-set
        // ArgumentException while GetSequenceOfSet(6, 1) throws the invalid-length one; no input
        // yields null or a partial table.
        return set switch
        {
            1 => length switch
            {
                4 => Sequences4_1,
                5 => Sequences5_1,
                _ => throw new System.ArgumentException("Invalid sequence length.")
            },
            2 => length switch
            {
                4 => Sequences4_2,
                5 => Sequences5_2,
                _ => throw new System.ArgumentException("Invalid sequence length.")
            },
            3 => length switch
            {
                4 => Sequences4Mixed,
                5 => Sequences5Mixed,
                _ => throw new System.ArgumentException("Invalid sequence length.")
            },
            _ => throw new System.ArgumentException("Invalid set number.")
        };
    }
}
