/*
 * Starts the audio core with static setup calls, then registers three rendering jobs and two
 * evaluation jobs, all before Processor.Start. Each rendering handler keeps its view's newest
 * bitmap. The note job's handler counts buffers and stamps the time, and Main polls that stamp to
 * tell when the recording has run out. A start that fails with InvalidOperationException ends Main
 * with exit code 1. Otherwise Main prints the meters and the note from MeterCalc's and FFT's
 * static fields and saves the three bitmaps as PPM pictures.
 */
namespace audiotools
{
	using System;
	using System.IO;
	using System.Threading;

	/// <summary>
	/// Starts the core as MainPage's constructor does, records the WAV that
	/// AUDIOTOOLS_MICROPHONE names until it is used up, then prints the meters
	/// and the note and writes the last fft, rta and wave pictures.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// Twelve semitone names from A upward, indexed by FFT.note, so that index must lie in 0 to
		/// 11.
		/// </summary>
		private static string[] notes = { "A-", "A#", "B-", "C-", "C#", "D-", "D#", "E-", "F-", "F#", "G-", "G#" };
		private static int[] fftBitmap, rtaBitmap, waveBitmap;
		private static int evaluations = 0;
		/// <summary>
		/// Set at launch, so the wait in Main counts its two-second allowance for the first buffer
		/// from this moment.
		/// </summary>
		private static DateTime lastEvaluation = DateTime.UtcNow;

		private static void AddRenderingJob(RendererBase renderer, RenderingDoneEventHandler handler)
		{
			RenderingJob job = new RenderingJob(renderer, handler);
			job.Visible = true;
			Processor.AddRenderingJob(job);
		}

		/// <summary>
		/// Writes a binary PPM: an ASCII P6 header, then three bytes a pixel from bits 16 to 23, 8
		/// to 15 and 0 to 7, with the top byte dropped, so 0xFF808080 becomes 128, 128, 128. The
		/// bitmap must hold width times height values for the data to match the header.
		/// </summary>
		private static void WritePPM(string name, int[] bitmap, int width, int height)
		{
			using (BinaryWriter writer = new BinaryWriter(File.Create(name)))
			{
				writer.Write(System.Text.Encoding.ASCII.GetBytes(string.Format("P6\n{0} {1}\n255\n", width, height)));
				foreach (int pixel in bitmap)
				{
					writer.Write((byte)(pixel >> 16));
					writer.Write((byte)(pixel >> 8));
					writer.Write((byte)pixel);
				}
			}
		}

		static int Main()
		{
			Settings.Read();
			LookupTables.Initialize();
			FFT.Initialize(4);
			Windowing.Initialize();
			MeterCalc.Initialize(480);
			MeterCalc.ResetMax(MeterType.SPL);
			MeterCalc.ResetMax(MeterType.Peak);
			MeterCalc.ResetMax(MeterType.RMS);

			Pipeline pipeline = new Pipeline(16000, 100);
			Processor.Initialize(null, pipeline);
			AddRenderingJob(new FFTRenderer(360, 512, 512), (s, e) => fftBitmap = e.Bitmap);
			AddRenderingJob(new RTARenderer(360, 440, 512), (s, e) => rtaBitmap = e.Bitmap);
			AddRenderingJob(new WaveRenderer(456, 480), (s, e) => waveBitmap = e.Bitmap);

			EvaluationJob meterEvaluation = new EvaluationJob(new MeterCalcEvaluator(), null);
			meterEvaluation.Unprocessed = true;
			meterEvaluation.InBackground = true;
			meterEvaluation.Visible = true;
			Processor.AddEvaluationJob(meterEvaluation);
			EvaluationJob noteEvaluation = new EvaluationJob(new NoteDetectionEvaluator(), (s, e) =>
			{
				evaluations++;
				lastEvaluation = DateTime.UtcNow;
			});
			noteEvaluation.Unprocessed = true;
			noteEvaluation.Visible = true;
			Processor.AddEvaluationJob(noteEvaluation);

			try
			{
				Processor.Start();
			}
			catch (InvalidOperationException e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}

			// The WAV is used up when no buffer has come for half a second.
			while (DateTime.UtcNow - lastEvaluation < TimeSpan.FromSeconds(evaluations == 0 ? 2 : 0.5))
				Thread.Sleep(100);
			Processor.Stop();

			// A count of zero means the note handler never ran, so there is no reading to print.
			if (evaluations == 0)
			{
				Console.Error.WriteLine("The WAV held less than one 100 ms buffer.");
				return 1;
			}
			Console.WriteLine("SPL:  {0:0} dB (max {1:0} dB)", MeterCalc.CurrentSPL, MeterCalc.MaxSPL);
			Console.WriteLine("Peak: {0:0} dB (max {1:0} dB)", MeterCalc.CurrentPeak, MeterCalc.MaxPeak);
			Console.WriteLine("RMS:  {0:0} dB (max {1:0} dB)", MeterCalc.CurrentRMS, MeterCalc.MaxRMS);
			Console.WriteLine("Note: {0}{1}, {2:0} hz", notes[FFT.note], FFT.oct, FFT.fund);

			WritePPM("fft.ppm", fftBitmap, 360, 512);
			WritePPM("rta.ppm", rtaBitmap, 360, 440);
			WritePPM("wave.ppm", waveBitmap, 456, 480);
			Console.WriteLine("Wrote fft.ppm, rta.ppm and wave.ppm ({0} buffers).", evaluations);
			return 0;
		}
	}
}
