/*
 * Maps Person to the people table through attributes, registers it and creates the structure. It
 * then inserts three rows, queries them, changes one, deletes another and prints the rows after
 * each query. Every operation is built first and takes effect only when Execute runs.
 */
using System;
using System.Collections;
using System.IO;
using Teltania;
using Teltania.Data;
using Teltania.Data.Database.Sql.MySql;
using Teltania.Data.Mapping;
using Teltania.Data.Settings;

namespace Teltania.Data.Example
{
	[Table("people")]
	public class Person
	{
		[Savable, Identifier]
		public int ID { get; set; }

		[Savable, Column("Name", Size = 50)]
		public string Name { get; set; }

		[Savable]
		public int Age { get; set; }
	}

	public static class Program
	{
		private static void Print(string title, IList rows)
		{
			Console.WriteLine(title);
			foreach (Person p in rows)
			{
				Console.WriteLine("  {0} {1} {2}", p.ID, p.Name, p.Age);
			}
		}

		public static void Main(string[] args)
		{
			// Data.config is copied beside the program; TELTANIA_MYSQL, when set, runs on MySQL instead.
			string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data.config");
			string mySql = Environment.GetEnvironmentVariable("TELTANIA_MYSQL");
			IDatabase db = mySql == null ? new DataConfigurator().Load(config, "main") : new MySqlDatabase();
			// Only the MySQL path calls Initialize, with the variable's value as its argument; the
			// configured database is used as Load returns it.
			if (mySql != null) db.Initialize(mySql);
			db.Register(typeof(Person));
			db.CreateStructure(false);

			db.Insert(new Person { ID = 1, Name = "Anna", Age = 30 }, new Person { ID = 2, Name = "Bob", Age = 15 },
				new Person { ID = 3, Name = "Carl", Age = 40 }).Execute();
			// Prints Anna (30) and Carl (40); Bob, at 15, fails the filter.
			Print("Older than 20:", db.Select.From(typeof(Person)).Where.Greater("Age", 20).Execute().AsList);

			// Indexing [0] throws if no row named Bob exists.
			Person bob = (Person)db.SelectObjects(typeof(Person), Condition.Equal("Name", "Bob"))[0];
			bob.Age = 16;
			db.Update(bob).Execute();
			db.Delete().From(typeof(Person)).Where.Equal("Name", "Carl").Execute();
			// Expected output: Anna 30 and Bob 16, in name order.
			Print("After update and delete:", db.Select.From(typeof(Person)).OrderBy("Name").Execute().AsList);
		}
	}
}
