namespace Teltania.Drawing.Rasterizers
{
    /// <summary>
    /// The first cell of one buffer row; the cells run by ascending X, one per X.
    /// </summary>
    public class RowData
    {
        public CellData First { get; set; }
    }

    /// <summary>
    /// What the outline's edges leave in pixel X of a row, in 1/256 pixel: Coverage is the signed
    /// height they cross, Area that height times the sum of their two x positions in the cell.
    /// </summary>
    public class CellData
    {
        public int X { get; set; }
        public int Area { get; set; }
        public int Coverage { get; set; }
        public CellData Next { get; set; }
    }
}
