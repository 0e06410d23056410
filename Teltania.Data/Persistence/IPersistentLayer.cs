/*
 * Declares a persistence layer over an IDatabase that creates contexts, processes command
 * collections with a success flag, and registers interceptors per object type, besides executing
 * queries.
 */
using System;
using Teltania.Data.Query;
using Teltania.Data.Mapping;
using Teltania.Data;
using Teltania.Data.Persistence;
using Teltania.Data.Database;

namespace Teltania.Data.Persistence
{
	/// <summary>
	/// Desribes a general Persistence layer.
	/// </summary>
	public interface IPersistentLayer : IQueryProcessor
	{
		IDatabase Database 
		{
			get;
			set;
		}

		IPersistentContext CreateContext();
		bool ProcessCommands(CommandCollection commands);

		void RegisterInterceptor(IPersistentInterceptor interceptor, System.Type objectType);
	}
}
