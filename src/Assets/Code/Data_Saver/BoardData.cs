/*
 * Two serializable shapes of a board's settings: Board is the older record read from the binary
 * BoardInfo.BLB file, while BoardData adds a points grid, multipliers and RGB color triples and is
 * stored as JSON in Board.txt.
 */
using System;

[Serializable]
public class Board
{
    public string boardName;
    public string[] categorieNames;
    public int rows;
    public bool finished;

    public bool[] ready;

    public bool teamModus;
    public bool[] team;

    public float strafeMultiplier;
    public int doubleForLast;
}

[Serializable]
public class BoardData
{
    public string boardName;
    public string[] categorieNames;
    public int rows;
    /// <summary>
    /// Flat and category-major: the cell for category c and row r sits at c * rows + r.
    /// </summary>
    public int[] punkte;
    public bool finished;

    public bool[] ready;

    public bool teamModus;
    public bool[] team;

    public float strafeMultiplier;
    public float lastMultiplier;
    public int moreForLast;
    //colors
    public float[] colorHeader;
    public float[] colorQuestion;
    public float[] colorAnswered;
    public float[] colorDuelQuestion;
}
