/*
 * Fluent step taking a duration through For, which returns the main API, or Done.
 */
using System;

namespace Teltania.Tasks
{
	public interface IFluentTimeSpanTaskApi
	{
		IFluentTaskApi For(TimeSpan duration);
		void Done();
	}
}
