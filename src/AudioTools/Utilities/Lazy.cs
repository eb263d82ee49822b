namespace audiotools
{
	using System;

	public class Lazy<T>
		where T : class, new()
	{
		private object clock;
		private T instance;
		public T Instance
		{
			get
			{
				if (instance == null)
					lock (clock)
					{
						if (instance == null)
							instance = new T();
					}
				return instance;
			}
		}

		public Lazy()
		{ clock = new object(); instance = null; }
	}
}
