/*
 * Declares the types that the data tests store and load. Person is a persistent, time-stamped
 * entity mapped to table people and cached. Its Name and Age setters report each change with the
 * old and new values, which lets the persistent context see it modified. Node, Leaf and Visit are
 * plain classes with savable fields for the nested loader and SQL type mapping. AuditInterceptor
 * records the order of add, update and remove calls, and PeopleModule registers Person with its
 * database.
 */
using System;
using System.Collections.Generic;
using Teltania;
using Teltania.Data;
using Teltania.Data.Mapping;
using Teltania.Data.Persistence;
using Teltania.Data.Query;
using Teltania.Modules;

namespace Teltania.Tests.Data
{
	[Table("people"), Cached(CacheMode.All)]
	public class Person : PersistentObject, ITimeStampedObject
	{
		private string mName;
		private int mAge;

		[Savable, Identifier]
		public int ID { get; set; }

		[Savable, Column("Name", Size = 50)]
		public string Name
		{
			get { return mName; }
			set { string old = mName; mName = value; PropertyChanged("Name", old, value); }
		}

		[Savable]
		public int Age
		{
			get { return mAge; }
			set { int old = mAge; mAge = value; PropertyChanged("Age", old, value); }
		}

		[Savable]
		public List<string> Tags { get; set; }

		[Savable]
		public DateTime CreatedOn { get; set; }

		[Savable]
		public DateTime ModifiedOn { get; set; }

		public void SetCreatedOn(DateTime value) { CreatedOn = value; }

		public void SetModifiedOn(DateTime value) { ModifiedOn = value; }

		/// <summary>
		/// The ID property is the identifier, which lookups such as Find by id go through.
		/// </summary>
		protected override object OnGetIdentifier() { return ID; }

		public Person() { }

		/// <summary>
		/// Sets the backing fields directly, so construction raises no PropertyChanged.
		/// </summary>
		public Person(int id, string name, int age) { ID = id; mName = name; mAge = age; }
	}

	public class Node
	{
		[Savable] public int ID;
		/// <summary>
		/// Nullable, so a top-level node has no parent.
		/// </summary>
		[Savable] public int? ParentID;
		[Savable] public string Name;
		[Savable] public string Color;
	}

	public class Leaf
	{
		[Savable] public int ID;
		[Savable] public int? ParentID;
		[Savable] public string Label;
	}

	public class Visit
	{
		[Savable, Identifier] public int ID;
		[Savable] public DayOfWeek? Day;
	}

	public class AuditInterceptor : IPersistentInterceptor
	{
		/// <summary>
		/// Filled in call order, so a test can compare the whole sequence.
		/// </summary>
		public List<string> Calls = new List<string>();

		public void ProcessAdd(IPersistentObject value, TransactionQuery query) { Calls.Add("add"); }

		public void ProcessUpdate(IPersistentObject value, TransactionQuery query) { Calls.Add("update"); }

		public void ProcessRemove(IPersistentObject value, TransactionQuery query) { Calls.Add("remove"); }
	}

	public class PeopleModule : DataModuleBase
	{
		protected override void OnRegisterTypes() { Database.Register(typeof(Person)); }
	}
}
