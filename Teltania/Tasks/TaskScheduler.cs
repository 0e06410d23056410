namespace Teltania.Tasks
{
	public partial class TaskScheduler
	{
		private IFluentTaskScheduler scheduler;

		private TaskScheduler()
		{
			scheduler = new DefaultTaskScheduler();
		}

		public static IFluentTaskScheduler Default
		{
			get { return GetInstance().scheduler; }
			// Replaces the scheduler for every later read of Default.
			set { GetInstance().scheduler = value; }
		}

		private static TaskScheduler GetInstance()
		{
			return Singleton.GetInstance();
		}

		private sealed partial class Singleton
		{
			/// <summary>
			/// Built once, when Singleton's static fields initialize, so all callers share it.
			/// </summary>
			private static readonly TaskScheduler instance = new TaskScheduler();
			public Singleton() { }

			public static TaskScheduler GetInstance()
			{
				return instance;
			}
		}
	}
}
