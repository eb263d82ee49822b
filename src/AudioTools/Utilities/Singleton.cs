namespace audiotools
{
	/// <summary>
	/// Hands out one shared instance of a type, made on first use.
	/// </summary>
	public static class Singleton
	{
		/// <summary>
		/// One Lazy per T; the default Lazy creates it once, thread-safely.
		/// </summary>
		private static class Shared<T>
			where T : class, new()
		{
			internal static Lazy<T> Instance = new Lazy<T>();
		}

		public static T Instance<T>()
			where T : class, new()
		{
			return Shared<T>.Instance.Instance;
		}
	}
}
