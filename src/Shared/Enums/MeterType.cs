namespace audiotools
{
    /// <summary>The different types of the meters.</summary>
    public enum MeterType
    {
        /// <summary>
        /// The values run 0, 1, 2 in declaration order. Inserting a member renumbers the ones after
        /// it.
        /// </summary>
        Peak = 0,
        RMS,
        SPL
    }
}
