/*
 * Takes microphone sample buffers, queues them, and drains the queue on one background thread that
 * runs each buffer through the current Pipeline and the registered evaluation and rendering jobs.
 * Initialize has to run before Start, SwitchPipeline or adding jobs, because it picks the audio
 * input, subscribes to SamplesReady and creates the queue and job lists. A buffer goes from
 * MicrophoneBufferReady to AddBuffer, which queues it and signals the thread. The thread then
 * preprocesses it, runs the unprocessed evaluations, processes it, runs the processed evaluations,
 * renders and reclaims it. When a Dispatcher was given, results reach handlers through it.
 */
namespace audiotools
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Windows.Threading;

	public static class Processor
	{
		/// <summary>
		/// AddBuffer drops a buffer only when Count is already above this, so the queue can hold
		/// five: at Count 4 the buffer is still enqueued, and at Count 5 it is reclaimed.
		/// </summary>
		private const int maxBuffers = 4;
		private static AudioInput audioinput;
		private static Pipeline audioPipeline;
		private static bool hasInitialized = false;

		public static bool HasInitialized
		{
			get { return hasInitialized; }
		}

		public static Pipeline AudioPipeline
		{
			get { return audioPipeline; }
		}

		public static IEnumerable<RenderingJob> RenderingJobs
		{
			get
			{
				foreach (RenderingJob job in renderJobs)
					yield return job;
			}
		}

		public static IEnumerable<EvaluationJob> EvaluationJobs
		{
			get
			{
				foreach (EvaluationJob job in evalJobs)
					yield return job;
			}
		}

		public static void Initialize(Dispatcher _uiThread, Pipeline _audioPipeline)
		{
			uiThread = _uiThread;
			audioinput = XnaAudioInput.Current;
			audioinput.SamplesReady += MicrophoneBufferReady;
			audioPipeline = _audioPipeline;
			buffers = new Queue<double[]>();
			renderJobs = new List<RenderingJob>();
			evalJobs = new List<EvaluationJob>();
			renderingFrozen = false;
			hasInitialized = true;
		}

		public static void SwitchPipeline(Pipeline _audioPipeline)
		{
			// Input is stopped while the pipeline reference is swapped and is restarted only if it
			// had been recording.
			bool wasRecording = audioinput.IsRecording;
			audioinput.Stop();
			audioPipeline = _audioPipeline;
			if (wasRecording)
				audioinput.Start();
		}

		#region Private members

		private static Dispatcher uiThread;
		private static Thread processingThread = null;
		private static AutoResetEvent autoReset;

		private static Queue<double[]> buffers;
		private static List<RenderingJob> renderJobs;
		private static List<EvaluationJob> evalJobs;

		private static bool renderingFrozen;
		
		/// <summary>
		/// The thread is created on the first buffer. Its event starts signalled, and the Set below
		/// wakes the thread for each buffer added.
		/// </summary>
		private static void RunThread()
		{
			if (processingThread == null)
			{
				autoReset = new AutoResetEvent(true);
				processingThread = new Thread(ProcessingThread);
				processingThread.IsBackground = true;
				processingThread.Start(); 
			}
			autoReset.Set();
		}

		private static void AddBuffer(double[] buffer)
		{
			lock (buffers)
			{
				if (buffers.Count > maxBuffers)
				{
					Allocator.ReclaimBuffer(buffer);
					return;
				}
				buffers.Enqueue(buffer);
			}
			RunThread();
		}

		private static void RunRenderingJobs(double[] buffer)
		{
			foreach (RenderingJob job in renderJobs)
			{
				// A job is computed when it is visible or marked to run in the background. Its
				// handler is called only when it is visible and rendering is not frozen, so a
				// background job does the work but reports nothing.
				if (job.OnScreen || job.RenderAnyway)
				{
					int[] bitmap = null;
					if (job.Renderer != null)
						bitmap = job.Renderer.Render(buffer);

					if (job.OnScreen && !renderingFrozen && bitmap != null && job.Handler != null)
					{
						// Invoke the event handler on the UI thread for
						// the renderer to use it.
						if (uiThread == null)
							job.Handler(null, new RenderingDoneEventArgs(bitmap));
						else
						{
							Action<RenderingJob> uihandler = (j) =>
							{
								j.Handler(null, new RenderingDoneEventArgs(bitmap));
							};
							// BeginInvoke queues the handler on the UI thread and returns, so the
							// processing thread goes on to the next job without waiting.
							uiThread.BeginInvoke(uihandler, job);						
						}
					}
				}
			}
		}

		private static void RunEvaluationJobs(double[] buffer, bool unprocessed)
		{
			foreach (EvaluationJob job in evalJobs)
			{
				// Each evaluation job runs once per buffer: before Process if NotProcessed is
				// true, after it otherwise.
				if (job.NotProcessed == unprocessed)
				{
					if (job.OnScreen || job.EvalAnyway)
					{
						object result = null;
						if (job.Evaluator != null)
							result = job.Evaluator.Evaluate(buffer);

						// Unlike rendering, a null result is still delivered to the handler.
						if (job.OnScreen && !renderingFrozen && job.Handler != null)
						{
							// Invoke the event handler on the UI thread for
							// the renderer to use it.
							if (uiThread == null)
								job.Handler(null, new EvaluationDoneEventArgs(result));
							else
							{
								Action<EvaluationJob> uihandler = (j) =>
								{
									j.Handler(null, new EvaluationDoneEventArgs(result));
								};
								uiThread.BeginInvoke(uihandler, job);
							}
						}
					}
				}
			}
		}

		private static void ProcessingThread()
		{
			while (true)
			{
				autoReset.WaitOne();

				double[] buffer;
				lock (buffers)
				{
					// If the queue is empty, the loop goes straight back to waiting.
					if (buffers.Count == 0)
						continue;

					buffer = buffers.Dequeue();
				}
				if (buffer == null)
					continue;

				// Convert input into desired form.
				double[] workbuffer = audioPipeline.Preprocess(buffer, 16000);

				// Evaluate unprocessed.
				RunEvaluationJobs(workbuffer, true);

				// Apply audio processing pipeline.
				audioPipeline.Process(workbuffer);				

				// Evaluate processed.
				RunEvaluationJobs(workbuffer, false);
				
				// Render for all rendering jobs.
				RunRenderingJobs(workbuffer);

				// Preprocess has already reclaimed the dequeued input, so only the working buffer
				// is returned here.
				Allocator.ReclaimBuffer(workbuffer);

				// When nothing is queued, any signal left over from extra Set calls is cleared, so
				// the next WaitOne blocks until AddBuffer signals again.
				lock (buffers)
					if (buffers.Count == 0)
						autoReset.Reset();
			}
		}
		
		#endregion

		public static void Start()
		{
			audioinput.Start();
		}

		public static void Stop()
		{
			audioinput.Stop();
		}

		public static void AddRenderingJob(RenderingJob job)
		{
			// RenderingJob does not override Equals, so this check catches the same instance added
			// twice, not an equal job.
			if (renderJobs.Contains(job))
				throw new InvalidOperationException("This job is already on the list.");
			// A new list replaces the old one, so a loop on the processing thread keeps iterating
			// its own copy undisturbed.
			renderJobs = new List<RenderingJob>(renderJobs) { job };
		}

		public static void AddEvaluationJob(EvaluationJob job)
		{
			if (evalJobs.Contains(job))
				throw new InvalidOperationException("This job is already on the list.");
			evalJobs = new List<EvaluationJob>(evalJobs) { job };
		}

		/// <summary>
		/// Jobs keep computing while frozen; only delivery to the handlers stops.
		/// </summary>
		public static void FreezeRendering()
		{
			renderingFrozen = true;
		}

		public static void UnfreezeRendering()
		{
			renderingFrozen = false;
		}

		private static void MicrophoneBufferReady(object sender, SamplesReadyEventArgs e)
		{
			AddBuffer(e.Buffer);
		}
	}
}
