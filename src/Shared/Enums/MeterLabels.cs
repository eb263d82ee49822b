namespace audiotools
{
    /// <summary>The different labels for the meters.</summary>
    public enum MeterLabels : int
    {
        /// <summary>
        /// The values run 0, 1, 2 in declaration order. Inserting a member renumbers the ones after
        /// it.
        /// </summary>
        Top = 0,
        Bottom,
        Description
    }
}
