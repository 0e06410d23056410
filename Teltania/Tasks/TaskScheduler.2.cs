namespace Teltania.Tasks
{
	public partial class TaskScheduler
	{
		private IFluentTaskScheduler scheduler;

		private TaskScheduler()
		{
			scheduler = new e();
		}

		public static IFluentTaskScheduler Default
		{
			get { return GetInstance().scheduler; }
			// Replaces the scheduler for every later read of Default.
			set { GetInstance().scheduler = value; }
		}

		private static TaskScheduler GetInstance()
		{
			return ak.tz();
		}

		private sealed partial class ak
		{
			/// <summary>
			/// Built once, when ak's static fields initialize, so all callers share it.
			/// </summary>
			private static readonly TaskScheduler ty = new TaskScheduler();
			public ak() { }

			public static TaskScheduler tz()
			{
				return ty;
			}
		}
	}
}
