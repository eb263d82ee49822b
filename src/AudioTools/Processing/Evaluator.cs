/*
 * Evaluators turn a buffer into a result for an EvaluationJob. Both shown here hand the buffer to
 * MeterCalc or FFT and return null, so their handlers get a null Result.
 */
namespace audiotools
{
	public abstract class EvaluatorBase
	{
		public abstract object Evaluate(double[] buffer);
	}

	public class MeterCalcEvaluator : EvaluatorBase
	{
		public sealed override object Evaluate(double[] buffer)
		{
			MeterCalc.SPLMeter(buffer);
			MeterCalc.PeakMeter(buffer, false);
			MeterCalc.PeakMeter(buffer, true);
			return null;
		}
	}

	public class NoteDetectionEvaluator : EvaluatorBase
	{
		public sealed override object Evaluate(double[] buffer)
		{
			double[] spectrum = FFT.GetFFT(buffer);
			FFT.FourierToNote(spectrum);
			// The spectrum is handed back to Allocator once note detection is done.
			Allocator.ReclaimBuffer(spectrum);
			return null;
		}
	}
}
