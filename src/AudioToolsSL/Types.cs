using System;
namespace audiotools {
  /// <summary>Enumerates different visual representations of waveforms.</summary>
  public enum WaveRenderStyle {
    /// <summary>Draws a line at the signal's peak.</summary>
    Line,
    /// <summary>Always draws a line from the top to the bottom of the visualization panel.</summary>
    Tunnel,
    /// <summary>Fills the area between the minimum and maximum value of the signal within that pixel row.</summary>
    Full
  }

	/// <summary>Delegate template for methods that your application wants the XNA module to call once it has been initialized.</summary>
	public delegate void XnaAdditionalCaller();

  /// <summary>Enumerates strategies for segmenting signals that are too small to resize.</summary>
  public enum StretchingMode {
    /// <summary>Works by continuously mirroring the series so that it becomes periodic.</summary>
    Mirror,
    /// <summary>Works by segmenting the series where omissions of the input are removed.</summary>
    SlidingWindow,
  }

  /// <summary>Enumerates standard weightings for measurements of sound strength.</summary>
  public enum WeightingFilter {
    /// <summary>Original strength of the signal with no weighting applied.</summary>
    None,
    /// <summary>Represents an estimation of perceived loudness according to the standard ISO 226: 2003.</summary>
    A,
    /// <summary>Represents an estimation of linear strength according to the old standard ISO 226: 1987.</summary>
    C
  }

  /// <summary>A data template for signal windowing functions.</summary>
  /// <param name="length">The length of the relevant signal window. A conforming function shall return an array of the given length.</param>
  /// <returns>The windowing function values ordered within a <see cref="System.Double"/> array, where the left-most element corresponds to the edge of the window.</returns>
  public delegate double[] WindowingFunction(int length);

  /// <summary>Enumerates common signal windowing functions.</summary>
  public enum WindowingFunctions {
    /// <summary>Returns unity for the full length.</summary>
    None = 0,
    /// <summary>Returns unity for the full length.</summary>
    Rectangular = 0,
    /// <summary>Gradually tapers off both edges, starting at a small positive number and ending at zero.</summary>
    Hann = 1
  }
}
