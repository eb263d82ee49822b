namespace audiotools
{
	/// <summary>
	/// Delegate type for rendering callbacks.
	/// </summary>
	public delegate void RenderingDoneEventHandler(object sender, RenderingDoneEventArgs e);

	/// <summary>
	/// Arguments for a RenderingDoneEvent.
	/// Contains the rendered bitmap.
	/// </summary>
	public class RenderingDoneEventArgs : System.EventArgs
	{
		public int[] Bitmap;

		public RenderingDoneEventArgs(int[] render)
		{
			Bitmap = render;
		}
	}

	/// <summary>
	/// Represents a specific rendering job.
	/// The result must be handled via callback
	/// functions encapsulated in the ResultDone handler
	/// as the computations can happen in another thread
	/// and call a return or display value can be hard
	/// from there.
	/// </summary>
	public sealed class RenderingJob
	{
		internal RendererBase Renderer;
		internal RenderingDoneEventHandler Handler;
		internal bool OnScreen;
		internal bool RenderAnyway;

		public bool Visible { get { return OnScreen; } set { OnScreen = value; } }
		/// <summary>
		/// InBackground renders without delivering. The handler is called only while Visible, not
		/// frozen, and given a non-null bitmap.
		/// </summary>
		public bool InBackground { get { return RenderAnyway; } set { RenderAnyway = value; } }

		public RenderingJob(RendererBase _renderer,
			RenderingDoneEventHandler _handler)
		{
			Renderer = _renderer;
			Handler = _handler;
			OnScreen = false;
			// With both flags false the job is skipped until Visible or InBackground is set.
			RenderAnyway = false;
		}
	}
}
