using System;
namespace audiotools
{
	/// <summary>
	/// Delegate type for evaluation callbacks.
	/// </summary>
	public delegate void EvaluationDoneEventHandler(object sender, EvaluationDoneEventArgs e);

	/// <summary>
	/// Arguments for a EvaluationDoneEvent.
	/// Contains the result of the evaluation.
	/// </summary>
	public class EvaluationDoneEventArgs : EventArgs
	{
		public object Result;

		public EvaluationDoneEventArgs(object o)
		{
			Result = o;
		}
	}

	/// <summary>
	/// Represents a specific evaluation job.
	/// The result must be handled via callback
	/// functions encapsulated in the ResultDone handler
	/// as the computations can happen in another thread
	/// and call a return or display value can be hard
	/// from there.
	/// </summary>
	public sealed class EvaluationJob
	{
		internal EvaluatorBase Evaluator;
		internal EvaluationDoneEventHandler Handler;
		/// <summary>
		/// True runs the evaluator before the main signal processors; false, the default, runs it
		/// after them.
		/// </summary>
		internal bool NotProcessed;
		internal bool OnScreen;
		internal bool EvalAnyway;

		public bool Unprocessed { get { return NotProcessed; } set { NotProcessed = value; } }
		public bool Visible { get { return OnScreen; } set { OnScreen = value; } }
		/// <summary>
		/// InBackground evaluates while not visible. The handler is called only while Visible and
		/// rendering is not frozen.
		/// </summary>
		public bool InBackground { get { return EvalAnyway; } set { EvalAnyway = value; } }

		public EvaluationJob(EvaluatorBase _evaluator,
			EvaluationDoneEventHandler _handler)
		{
			Evaluator = _evaluator;
			Handler = _handler;
			EvalAnyway = false;
			// With both flags false the job is skipped until Visible or InBackground is set.
			OnScreen = false;
		}
	}
}
