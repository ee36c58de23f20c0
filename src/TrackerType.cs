namespace Reptile
{
    /// <summary>
    /// Written to the stats file as an int before each tracker's data.
    /// </summary>
    public enum TrackerType
    {
        SUM,
        MAX,
        MIN,
        REPLACE
    }
}
