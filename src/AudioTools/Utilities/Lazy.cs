/*
 * Creates one T when Instance is first read, checking for null both before and inside the lock, so
 * only the first caller to take the lock constructs it.
 */
namespace audiotools
{
	using System;

	public class Lazy<T>
		where T : class, new()
	{
		private object instanceLock;
		private T instance;
		public T Instance
		{
			get
			{
				if (instance == null)
					lock (instanceLock)
					{
						if (instance == null)
							instance = new T();
					}
				return instance;
			}
		}

		public Lazy()
		{ instanceLock = new object(); instance = null; }
	}
}
