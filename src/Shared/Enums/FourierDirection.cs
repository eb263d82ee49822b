namespace audiotools 
{
    /// <summary>The direction of the Fourier transform applied by a call to the FFT() method.</summary>
    /// <remarks>For values corresponding to the BFP FFT method please see the BFPDirection enumeration.</remarks>
    public enum FourierDirection
    {
        /// <summary>
        /// The values are explicitly +1 and -1. Keep them if the direction is ever cast to int.
        /// </summary>
        Forward = 1,
        Backward = -1,
    }
}
