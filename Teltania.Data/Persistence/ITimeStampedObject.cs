/*
 * Declares creation and modification times, readable as properties and set through separate
 * methods.
 */
using System;

namespace Teltania.Data.Persistence
{
	public interface ITimeStampedObject
	{
		DateTime CreatedOn{get;}
		void SetCreatedOn(DateTime value);

		DateTime ModifiedOn{get;}
		void SetModifiedOn(DateTime value);

		
	}
}
