/*
 * Integration tests that run the data layer against a live MySQL server. Each test first calls
 * Seed, which rebuilds both tables and inserts Anna 30, Bob 15, Carl 40 and Dan 22. Because the
 * tables are rebuilt, these rows get ids 1 to 4, and every expected string and id below is traced
 * from that starting set. The tests cover the fluent Select, Update and Delete builders and the
 * Condition operators. They also cover Begin/End batches, explicit transaction tokens, and a
 * persistent context that writes back added and edited objects.
 */
using System;
using System.Collections;
using System.Linq;
using Teltania;
using Teltania.Data;
using Teltania.Data.Database.Sql.MySql;
using Teltania.Data.Exceptions;
using Teltania.Data.Mapping;
using Teltania.Data.Persistence;
using Teltania.Data.Query;
using Xunit;

namespace Teltania.Tests.MySql
{
	/// <summary>
	/// Rows get an auto-incremented integer key. Age is the only property whose setter reports a
	/// change, passing both the old and the new value.
	/// </summary>
	[Table("mysql_people"), Cached(CacheMode.All)]
	public class Member : PersistentObject
	{
		/// <summary>
		/// The backing field lets the Age setter capture the old value before overwriting it.
		/// </summary>
		private int mAge;

		[Savable, Identifier(Auto = true)]
		public int ID { get; set; }

		[Savable, Column("Name", Size = 50)]
		public string Name { get; set; }

		[Savable]
		public int Age
		{
			get { return mAge; }
			set { int old = mAge; mAge = value; PropertyChanged("Age", old, value); }
		}

		[Savable]
		public byte Level { get; set; }

		protected override object OnGetIdentifier() { return ID; }

		public Member() { }

		/// <summary>
		/// The constructor assigns mAge directly, so building a member raises no Age change.
		/// </summary>
		public Member(string name, int age) { Name = name; mAge = age; }
	}

	/// <summary>
	/// The caller supplies the Guid key because Auto is not set. Active maps to a column that can
	/// hold NULL.
	/// </summary>
	[Table("mysql_badges")]
	public class Badge
	{
		[Savable, Identifier]
		public Guid ID { get; set; }

		[Savable, Column("Code", Size = 20)]
		public string Code { get; set; }

		[Savable]
		public bool? Active { get; set; }
	}

	// One class, so the tests run one after another on the shared tables.
	public class MySqlTests
	{
		// The server is never skipped: Initialize opens a connection and throws when it is down.
		public static string ConnectionString
		{
			// The TELTANIA_MYSQL variable overrides the default connection to a local server.
			get { return Environment.GetEnvironmentVariable("TELTANIA_MYSQL") ?? "Server=127.0.0.1;Database=teltania;Uid=teltania;Pwd=teltania;SslMode=None"; }
		}

		/// <summary>
		/// Initialize must run before Register, and Register before CreateStructure. Passing false
		/// drops any old data, so each test restarts the ids at 1. Both insert paths, the builder
		/// with Execute and InsertObjects, are used.
		/// </summary>
		private static MySqlDatabase Seed()
		{
			MySqlDatabase db = new MySqlDatabase();
			db.Initialize(ConnectionString);
			db.Register(typeof(Member));
			db.Register(typeof(Badge));
			db.CreateStructure(false);
			db.Insert(new Member("Anna", 30), new Member("Bob", 15), new Member("Carl", 40)).Execute();
			db.InsertObjects(new Member("Dan", 22));
			return db;
		}

		private static string Names(IList list)
		{
			// Cast throws if the list holds anything other than Member.
			return string.Join(",", list.Cast<Member>().Select(m => m.Name));
		}

		private static string All(IDatabase db)
		{
			// Ordering by ID gives the names in insertion order.
			return Names(db.Select.From(typeof(Member)).OrderBy("ID").Execute().AsList);
		}

		[Fact]
		public void InsertsReadBackAutoIdsAndSelects()
		{
			MySqlDatabase db = Seed();
			Member eve = new Member("Eve", 19) { Level = 200 };
			db.InsertObjects(eve);
			// Four seeded rows precede Eve, so the key read back into the object is 5.
			Assert.Equal(5, eve.ID);
			Assert.Equal("1 Anna,2 Bob,3 Carl,4 Dan,5 Eve", string.Join(",", db.SelectObjects(typeof(Member), null).Cast<Member>().Select(m => m.ID + " " + m.Name)));
			// 200 is above 127, so the value must come back as an unsigned byte.
			Assert.Equal(200, ((Member)db.SelectObjects(typeof(Member), Condition.Equal("Name", "Eve"))[0]).Level);

			// Ages are Anna 30, Bob 15, Carl 40, Dan 22 and Eve 19. Age 21 to 34 matches Anna and
			// Dan, and the Or adds Carl.
			Assert.Equal("Anna,Carl,Dan", Names(db.Select.From(typeof(Member)).Where.Greater("Age", 20).And.Less("Age", 35).Or.Equal("Name", "Carl").Execute().AsList));
			// This keeps ages 20 to 34, which are Anna 30 and Dan 22. Eve 19 and Bob 15 fall out.
			Assert.Equal("Anna,Dan", Names(db.SelectObjects(typeof(Member), Condition.Less("Age", 35) & !Condition.Less("Age", 20))));
			Assert.Equal("Carl,Anna,Dan,Eve,Bob", Names(db.Select.From(typeof(Member)).OrderBy("Age", Teltania.Application.Sort.SortDirection.Descending).Execute().AsList));
			// Ascending order is Bob, Eve, Dan, Anna, Carl. Skipping 1 and taking 2 leaves Eve and
			// Dan.
			Assert.Equal("Eve,Dan", Names(db.Select.From(typeof(Member)).OrderBy("Age").Skip(1).Take(2).Execute().AsList));
			Assert.Equal("Bob,Eve", Names(db.Select.From(typeof(Member)).OrderBy("Age").Take(2).Execute().AsList));
			Assert.Equal("Anna,Carl", Names(db.Select.From(typeof(Member)).OrderBy("Age").Skip(3).Execute().AsList));
			// Only Name is read, so Age keeps its default of 0.
			Member named = (Member)db.Select.From(typeof(Member)).Fields("Name").Where.Equal("Name", "Eve").Execute().AsSingleObject;
			Assert.Equal("Eve 0", named.Name + " " + named.Age);

			// Guid keys and sized strings become varchar columns, which can be primary keys.
			Badge badge = new Badge { ID = Guid.NewGuid(), Code = "gold" };
			db.InsertObjects(badge);
			Assert.Equal(badge.ID, ((Badge)db.SelectObjects(typeof(Badge), null)[0]).ID);
			// A nullable bool column holding NULL reads back as null.
			Assert.Null(((Badge)db.SelectObjects(typeof(Badge), null)[0]).Active);
			// Only this badge has Code "silver", so the lookup below returns it.
			db.InsertObjects(new Badge { ID = Guid.NewGuid(), Code = "silver", Active = true });
			Assert.Equal(true, ((Badge)db.SelectObjects(typeof(Badge), Condition.Equal("Code", "silver"))[0]).Active);
		}

		[Fact]
		public void UpdatesAndDeletesByObjectAndCondition()
		{
			MySqlDatabase db = Seed();
			// Bob is id 2, so his row keeps its place in id order after the rename.
			Member bob = (Member)db.SelectObjects(typeof(Member), Condition.Equal("Name", "Bob"))[0];
			bob.Name = "Rob";
			bob.Age = 16;
			db.Update(bob).Execute();
			// Only Age is written, taken from the template member, to every row with Age above 25.
			// Anna 30 and Carl 40 become 50, and the name X is never written.
			db.Update(new Member("X", 50)).Fields("Age").Where.Greater("Age", 25).Execute();
			Assert.Equal("Anna 50,Rob 16,Carl 50,Dan 22", string.Join(",", db.SelectObjects(typeof(Member), null).Cast<Member>().Select(m => m.Name + " " + m.Age)));
			// The Distinct names are the columns read when no Fields are given.
			Assert.Equal("16,22,50", string.Join(",", db.Select.From(typeof(Member)).Distinct("Age").OrderBy("Age").Execute().AsList.Cast<Member>().Select(m => m.Age)));

			// Keeping the old data leaves the table and its rows.
			db.CreateStructure(typeof(Member), true);
			// The row is deleted by Rob's identifier. The next delete removes Anna and Carl, both
			// now 50.
			db.Delete(bob).Execute();
			db.Delete().From(typeof(Member)).Where.Greater("Age", 40).Execute();
			Assert.Equal("Dan", All(db));
			// With no Where clause every row goes, so All joins an empty list into "".
			db.Delete().From(typeof(Member)).Execute();
			Assert.Equal("", All(db));
		}

		[Fact]
		public void TransactionsCommitOrLeaveNoRows()
		{
			MySqlDatabase db = Seed();
			Member anna = (Member)db.SelectObjects(typeof(Member), Condition.Equal("Name", "Anna"))[0];
			anna.Age = 31;
			// Begin and End group the insert and the update into one transaction. Eve gets id 5.
			db.Begin.Insert(new Member("Eve", 19)).Update(anna).End.Execute();
			Assert.Equal("Anna,Bob,Carl,Dan,Eve", All(db));
			Assert.Equal(31, ((Member)db.SelectObjects(typeof(Member), Condition.Equal("Name", "Anna"))[0]).Age);

			// The second badge repeats the first one's key, so the batch fails after two inserts.
			Badge badge = new Badge { ID = Guid.NewGuid(), Code = "a" };
			// ThrowsAny also accepts subclasses of DataExceptionBase. The rows below show that Fay
			// and the first badge were rolled back too.
			Assert.ThrowsAny<DataExceptionBase>(() => db.Begin.Insert(badge).Insert(new Member("Fay", 20)).Insert(badge).Execute());
			Assert.Equal("Anna,Bob,Carl,Dan,Eve", All(db));
			Assert.Empty(db.SelectObjects(typeof(Badge), null));

			// A nested transaction commits with its parent, and its failure leaves neither's rows.
			db.Begin.Insert(new Member("Fay", 20)).Begin.Insert(new Member("Gil", 21)).End.End.Execute();
			Assert.Equal("Anna,Bob,Carl,Dan,Eve,Fay,Gil", All(db));
			// The inner batch's duplicate key also undoes Ida, who was inserted by the outer
			// batch.
			Assert.ThrowsAny<DataExceptionBase>(() => db.Begin.Insert(new Member("Ida", 20)).Begin.Insert(badge).Insert(badge).End.End.Execute());
			Assert.Equal("Anna,Bob,Carl,Dan,Eve,Fay,Gil", All(db));

			// A select inside a transaction sees its uncommitted rows.
			object tx = db.BeginTransaction();
			db.InsertObjects(new Member("Gus", 50));
			Assert.Equal("Gus", Names(db.SelectObjects(typeof(Member), Condition.Equal("Name", "Gus"))));
			// Cancelling rolls back Gus, whom the select inside the transaction had seen.
			db.CancelTransaction(tx);
			Assert.Empty(db.SelectObjects(typeof(Member), Condition.Equal("Name", "Gus")));

			tx = db.BeginTransaction();
			db.InsertObjects(new Member("Hal", 60));
			db.CommitTransaction(tx);
			Assert.Equal("Anna,Bob,Carl,Dan,Eve,Fay,Gil,Hal", All(db));
		}

		[Fact]
		public void PersistentContextAddsAndUpdates()
		{
			MySqlDatabase db = Seed();
			// The layer wraps the database, and the context is created from it.
			PersistentLayer layer = new PersistentLayer();
			layer.Database = db;
			IPersistentContext ctx = layer.CreateContext();
			Member eve = new Member("Eve", 19), fay = new Member("Fay", 20);
			ctx.Add(eve, fay);
			// Persist inserts the added objects and writes the generated keys 5 and 6 back into
			// them.
			ctx.Persist();
			Assert.Equal(new[] { 5, 6 }, new[] { eve.ID, fay.ID });
			Assert.True(fay.Persistent);
			// Added objects are cached under the ids read back.
			Assert.Same(eve, ctx.Find(typeof(Member), 5));
			Assert.Null(ctx.Find(typeof(Member), 0));

			// Bob is read through the context. The next Persist saves his Age edit together with
			// Fay's.
			Member bob = (Member)ctx.Select.From(typeof(Member)).Where.Equal("Name", "Bob").Execute().AsSingleObject;
			bob.Age = 16;
			fay.Age = 21;
			ctx.Persist();
			Assert.Equal("Anna 30,Bob 16,Carl 40,Dan 22,Eve 19,Fay 21", string.Join(",", db.SelectObjects(typeof(Member), null).Cast<Member>().Select(m => m.Name + " " + m.Age)));
		}
	}
}
