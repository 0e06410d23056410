/*
 * Tests the data layer end to end against the in-memory and XML databases, and against
 * MsSqlDatabase subclasses that build SQL text or record parameter values. Each test instance gets
 * its own temporary directory for config and XML files; the constructor creates it and Dispose
 * deletes it. Seed registers Person, creates its structure and stores four people. Most tests then
 * run select, update and delete queries and compare the names that come back, in the order the
 * query gives them. Conditions, the persistent context, the nested XML loader, translated errors
 * and dialect mapping follow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Teltania.Application.Language;
using Teltania.Application.Language.Vietnamese;
using Teltania.Data;
using Teltania.Data.Database.Memory;
using Teltania.Data.Database.Sql;
using Teltania.Data.Database.Sql.Dialect;
using Teltania.Data.Exceptions;
using Teltania.Data.Mapping;
using Teltania.Data.Persistence;
using Teltania.Data.Query;
using Teltania.Data.Settings;
using Xunit;

namespace Teltania.Tests.Data
{
	public class DataTests : IDisposable
	{
		/// <summary>
		/// A name unique to each instance keeps tests from sharing files.
		/// </summary>
		private readonly string mDir = Path.Combine(Path.GetTempPath(), "teltania-data-" + Guid.NewGuid().ToString("N"));

		public DataTests() { Directory.CreateDirectory(mDir); }

		public void Dispose() { Directory.Delete(mDir, true); }

		private string Config(string body)
		{
			string path = Path.Combine(mDir, "Data.config");
			// Wraps the given Database elements in a Settings root, the layout that
			// DataConfigurator.Load reads.
			File.WriteAllText(path, "<Settings>" + body + "</Settings>");
			return path;
		}

		private static string Names(IList list)
		{
			return string.Join(",", list.Cast<Person>().Select(p => p.Name));
		}

		private static IDatabase Seed(IDatabase db)
		{
			db.Register(typeof(Person));
			db.CreateStructure(false);
			// Insert takes several objects and runs on Execute, and InsertObjects adds Dan, giving
			// Anna 30, Bob 15, Carl 40 and Dan 22.
			db.Insert(new Person(1, "Anna", 30), new Person(2, "Bob", 15), new Person(3, "Carl", 40)).Execute();
			db.InsertObjects(new Person(4, "Dan", 22));
			return db;
		}

		[Fact]
		public void ConfiguratorLoadsMemoryAndXmlAndPublishesErrors()
		{
			string path = Config("<Database><Name>mem</Name><Type>Memory</Type><Connection>-</Connection></Database>"
				+ "<Database><Name>files</Name><Type>XML</Type><Connection>" + mDir + "</Connection></Database>"
				+ "<Database><Name>typeless</Name><Connection>x</Connection></Database>");
			DataConfigurator configurator = new DataConfigurator();
			// Names match regardless of case: MEM finds mem.
			Assert.IsType<InMemoryDatabase>(configurator.Load(path, "MEM"));
			// The XML database's path comes back with a trailing backslash.
			Assert.Equal(mDir + "\\", ((XmlDatabase)configurator.Load(path, "files")).Path);
			// An empty name is expected to give an InMemoryDatabase, the type of the first entry.
			Assert.IsType<InMemoryDatabase>(configurator.Load(path, ""));
			// A missing name is reported in brackets; an entry with no Type names the missing
			// element.
			Assert.Contains("[nothere]", Assert.Throws<DataConfigException>(() => configurator.Load(path, "nothere")).Message);
			Assert.Contains("<Type>", Assert.Throws<DataConfigException>(() => configurator.Load(path, "typeless")).Message);
			Assert.Throws<Teltania.Exceptions.FileNotFoundException>(() => configurator.Load(Path.Combine(mDir, "none.config"), ""));
		}

		[Fact]
		public void InMemoryQueriesSelectUpdateAndDelete()
		{
			IDatabase db = Seed(new InMemoryDatabase());
			// Read as (Age > 20 and Age < 35) or Name = Carl: Anna 30 and Dan 22 pass the first
			// part, Carl passes the second, and Bob 15 passes neither.
			Assert.Equal("Anna,Carl,Dan", Names(db.Select.From(typeof(Person)).Where.Greater("Age", 20).And.Less("Age", 35).Or.Equal("Name", "Carl").Execute().AsList));
			Assert.Equal("Bob,Dan,Anna,Carl", Names(db.Select.From(typeof(Person)).OrderBy("Age").Execute().AsList));
			// Descending by age is Carl 40, Anna 30, Dan 22, Bob 15; skipping one and taking two
			// leaves Anna, Dan.
			Assert.Equal("Anna,Dan", Names(db.Select.From(typeof(Person)).OrderBy("Age", Teltania.Application.Sort.SortDirection.Descending).Skip(1).Take(2).Execute().AsList));
			Assert.Equal("Anna,Bob,Carl,Dan", Names(db.Select.From(typeof(Person)).Execute().AsSortedList("Name")));

			// Update chosen fields of every row that matches, from a template object.
			db.Update(new Person(9, "X", 50)).Fields("Age").Where.Greater("Age", 25).Execute();
			// The template's ID 9 and name X are not copied; only Age 50 goes to Anna and Carl,
			// the rows over 25. The ages are then 50, 15, 50 and 22, so Distinct on Age drops Carl
			// as the second 50.
			Assert.Equal("Anna 50,Bob 15,Carl 50,Dan 22", string.Join(",", db.SelectObjects(typeof(Person), null).Cast<Person>().Select(p => p.Name + " " + p.Age)));
			// Distinct drops rows whose chosen fields repeat.
			Assert.Equal("Anna,Bob,Dan", Names(db.Select.From(typeof(Person)).Distinct("Age").Execute().AsList));
			// With no Fields list the template's name and age go to Dan's row, making it Same, age
			// 1.
			db.Update(new Person(9, "Same", 1)).Where.Equal("Name", "Dan").Execute();
			Assert.Equal(1, ((Person)db.SelectObjects(typeof(Person), Condition.Equal("Name", "Same"))[0]).Age);

			db.Delete(db.SelectObjects(typeof(Person), Condition.Equal("Name", "Bob"))[0]).Execute();
			// Bob is deleted by object, and Anna and Carl, both 50, are over 40, so only Same
			// remains.
			db.Delete().From(typeof(Person)).Where.Greater("Age", 40).Execute();
			Assert.Equal("Same", Names(db.Select.From(typeof(Person)).Execute().AsList));

			// Query text: aggregates with fields, fields alone, arrays of values.
			Assert.Equal("SELECT Max(Age), Name FROM " + typeof(Person) + " ORDER BY Age Ascending", new SelectQuery().Max("Age").Fields("Name").From(typeof(Person)).OrderBy("Age").ToString());
			Assert.Equal("SELECT Name FROM " + typeof(Person), new SelectQuery().Fields("Name").From(typeof(Person)).ToString());
			// An array given to Insert or Delete is listed element by element.
			Assert.Equal("INSERT 1, 2", new InsertQuery(new[] { 1, 2 }).ToString());
			Assert.Equal("DELETE 1, 2", new DeleteQuery(new[] { 1, 2 }).ToString());
		}

		[Fact]
		public void XmlDatabaseRowsSurviveReopen()
		{
			XmlDatabase db = new XmlDatabase();
			db.Initialize(mDir);
			Seed(db);
			Person anna = (Person)db.SelectObjects(typeof(Person), Condition.Equal("ID", 1))[0];
			anna.Tags = new List<string> { "a", "b" };
			anna.CreatedOn = new DateTime(2020, 1, 2, 3, 4, 5, 678);
			db.Update(anna).Execute();
			db.Delete().From(typeof(Person)).Where.Equal("Name", "Bob").Execute();
			// Close is expected to write the rows, so that a new instance can read them back.
			db.Close();

			XmlDatabase reopened = new XmlDatabase();
			reopened.Initialize(mDir);
			// Bob was deleted, so the first two by ID are Anna and Carl. Anna's tag list and her
			// CreatedOn, milliseconds included, must come back equal.
			IList rows = reopened.Select.From(typeof(Person)).OrderBy("ID").Take(2).Execute().AsList;
			Assert.Equal("Anna,Carl", Names(rows));
			Assert.Equal(new[] { "a", "b" }, ((Person)rows[0]).Tags);
			Assert.Equal(anna.CreatedOn, ((Person)rows[0]).CreatedOn);
			Assert.Equal(40, ((Person)rows[1]).Age);

			// An insert before any select keeps the file's rows; a type only read is saved too.
			reopened = new XmlDatabase();
			reopened.Initialize(mDir);
			// Eve is inserted before anything is read; the rows already in the file must survive
			// the save.
			reopened.InsertObjects(new Person(5, "Eve", 19));
			reopened.Close();
			reopened = new XmlDatabase();
			reopened.Initialize(mDir);
			// Carl's row is read only to update its age, and Close must still save the change.
			reopened.Update(new Person(0, "X", 41)).Fields("Age").Where.Equal("Name", "Carl").Execute();
			reopened.Close();
			reopened = new XmlDatabase();
			reopened.Initialize(mDir);
			// Anna kept 30 because her earlier update carried her own age; Carl is now 41.
			Assert.Equal("Anna 30,Carl 41,Dan 22,Eve 19", string.Join(",", reopened.Select.From(typeof(Person)).OrderBy("ID").Execute().AsList.Cast<Person>().Select(p => p.Name + " " + p.Age)));
		}

		[Fact]
		public void BeginBatchesQueriesInOneTransaction()
		{
			IDatabase db = Seed(new InMemoryDatabase());
			Person carl = (Person)db.SelectObjects(typeof(Person), Condition.Equal("ID", 3))[0];
			// Begin opens a transaction; queries chained on it are collected and run only on
			// Execute.
			TransactionQuery tx = db.Begin;
			tx.Update(carl).Insert(new Person(5, "Eve", 19));
			tx.Delete(carl);
			// One update, one insert and one delete were collected.
			Assert.Equal(3, tx.Transaction.Commands.Count);
			tx.Execute();
			// Carl is updated and then deleted in the same transaction, so Eve is the only change
			// that shows.
			Assert.Equal("Anna,Bob,Dan,Eve", Names(db.Select.From(typeof(Person)).OrderBy("ID").Execute().AsList));
			// The nested Begin and End pair joins the outer transaction, so one Execute stores
			// both Fay and Gus.
			db.Begin.Insert(new Person(6, "Fay", 20)).Begin.Insert(new Person(7, "Gus", 21)).End.End.Execute();
			Assert.Equal("Anna,Bob,Dan,Eve,Fay,Gus", Names(db.Select.From(typeof(Person)).OrderBy("ID").Execute().AsList));

			// A query put in place of another joins the same transaction.
			tx = db.Begin;
			tx.Insert(new Person(8, "Hal", 22));
			InsertQuery ida = new InsertQuery(new Person(8, "Ida", 23));
			// Replacing Hal's query with Ida's drops Hal, and Jo, chained on Ida's query, runs
			// with it.
			tx.Transaction.Commands[0] = ida;
			ida.Insert(new Person(9, "Jo", 24));
			tx.Execute();
			Assert.Equal("Anna,Bob,Dan,Eve,Fay,Gus,Ida,Jo", Names(db.Select.From(typeof(Person)).OrderBy("ID").Execute().AsList));
		}

		[Fact]
		public void ConditionsCombineAndConvertToText()
		{
			Person p = new Person(1, "Anna", 30);
			// & and | combine conditions and ! negates: Age 30 > 20 holds and the name is not Bob.
			Assert.True(Condition.Match(p, Condition.Greater("Age", 20) & !Condition.Equal("Name", "Bob")));
			// Age 30 < 20 fails but the name is not empty, so the Or holds.
			Assert.True(Condition.Match(p, Condition.Less("Age", 20) | Condition.NotEmpty("Name")));
			ConditionCollection errors = new ConditionCollection();
			// The name matches but Age 30 <= 29 fails, and that one failing part is added to
			// errors.
			Assert.False(Condition.Match(p, Condition.Equal("Name", "Anna") & Condition.LessOrEqual("Age", 29), errors));
			Assert.Single(errors);
			Assert.True(Condition.Match(p, Condition.Empty));

			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Condition));
			Condition c = Condition.Greater("Age", 17) & (Condition.Equal("Name", "Anna") | Condition.NotEmpty("Name"));
			string text = converter.ConvertToString(c);
			// Each comparison is written with its value's type and the value in quotes, nested in
			// parentheses, so the text can be parsed back, as the round trip checks.
			Assert.Equal("((Age > System.Int32 \"17\") & ((Name = System.String \"Anna\") | (Name NotEmpty)))", text);
			Assert.Equal(text, converter.ConvertToString(converter.ConvertFromString(text)));
			// An empty string value must also survive the round trip.
			text = converter.ConvertToString(Condition.Equal("Name", ""));
			Assert.Equal(text, converter.ConvertToString(converter.ConvertFromString(text)));
			// An unknown type name throws TypeNotFoundException, and a negated condition has no
			// text form and throws UnsupportedException.
			Assert.Throws<Teltania.Exceptions.TypeNotFoundException>(() => converter.ConvertFromString("(Age > No.Such.Type \"1\")"));
			Assert.Throws<Teltania.Exceptions.UnsupportedException>(() => converter.ConvertToString(!Condition.Equal("Age", 1)));
		}

		[Fact]
		public void PersistentContextTracksAddsChangesAndDeletes()
		{
			IDatabase db = new InMemoryDatabase();
			PersistentLayer layer = new PersistentLayer();
			layer.Database = db;
			AuditInterceptor audit = new AuditInterceptor();
			// The interceptor sees each add, update and remove of Person through this layer.
			layer.RegisterInterceptor(audit, typeof(Person));
			IPersistentContext ctx = layer.CreateContext();
			int changes = 0;
			// Counts Changed events; ten are expected by the time of Anna's delete.
			ctx.Changed += delegate { changes++; };

			// New objects that all still have id 0 are each inserted.
			Person anna = new Person(0, "Anna", 30), bob = new Person(0, "Bob", 15);
			// Both still have ID 0, yet each must be inserted, not treated as one object.
			ctx.Add(anna, bob);
			Assert.True(ctx.Modified);
			ctx.Persist();
			Assert.Equal("Anna,Bob", Names(db.SelectObjects(typeof(Person), null)));
			Assert.True(anna.Persistent);
			// For a new object, Persist sets CreatedOn and ModifiedOn to the same time.
			Assert.NotEqual(DateTime.MinValue, anna.CreatedOn);
			Assert.Equal(anna.CreatedOn, anna.ModifiedOn);
			anna.ID = 1;
			bob.ID = 2;

			Person loaded = (Person)ctx.Select.From(typeof(Person)).Where.Equal("Name", "Bob").Execute().AsSingleObject;
			// Find for ID 2 returns the object added earlier, not a new copy.
			Assert.Same(bob, ctx.Find(typeof(Person), 2));
			// A change made through the setter of a loaded object marks the context modified.
			loaded.Age = 16;
			Assert.True(ctx.Modified);
			ctx.Persist();
			Assert.True(bob.ModifiedOn >= bob.CreatedOn);

			// A change followed by a delete of a stored object still deletes it.
			anna.Age = 31;
			// A change followed by a delete persists only the delete: the audit shows one update,
			// Bob's, then Anna's remove.
			ctx.Delete(anna);
			ctx.Persist();
			Assert.Equal("Bob", Names(db.SelectObjects(typeof(Person), null)));
			Assert.Null(ctx.Find(typeof(Person), 1));
			Assert.Equal(new[] { "add", "add", "update", "remove" }, audit.Calls);
			Assert.Equal(10, changes);

			// A deleted object is no longer stored, so adding it again inserts it.
			Assert.False(anna.Persistent);
			ctx.Add(anna);
			ctx.Persist();
			// Anna is inserted again as a new row, after Bob.
			Assert.Equal("Bob,Anna", Names(db.SelectObjects(typeof(Person), null)));

			// Adds inside a Begin/End scope are persisted with the rest and count as stored; a
			// cancelled scope is dropped.
			Person cleo = new Person(3, "Cleo", 50);
			// Adds between Begin and End are kept for Persist; Cancel drops those in its scope, so
			// Dora is never stored.
			object scope = ctx.Begin();
			ctx.Add(cleo);
			ctx.End(scope);
			scope = ctx.Begin();
			ctx.Add(new Person(4, "Dora", 60));
			ctx.Cancel(scope);
			ctx.Persist();
			Assert.Equal("Bob,Anna,Cleo", Names(db.SelectObjects(typeof(Person), null)));
			Assert.True(cleo.Persistent);
			scope = ctx.Begin();
			// A delete inside a scope is applied by Persist and clears Persistent.
			ctx.Delete(cleo);
			ctx.End(scope);
			ctx.Persist();
			Assert.False(cleo.Persistent);
			Assert.Equal("Bob,Anna", Names(db.SelectObjects(typeof(Person), null)));
		}

		[Fact]
		public void NestedObjectLoaderInheritsFromParents()
		{
			string path = Path.Combine(mDir, "nodes.xml");
			// Node 2 has no Color and takes red from node 1, and node 3 has no Name and takes
			// child from node 2; ParentID comes from the enclosing element.
			File.WriteAllText(path, "<Nodes><Node ID=\"1\" Name=\"root\" Color=\"red\"><Node ID=\"2\" Name=\"child\"><Node ID=\"3\" Color=\"blue\"/></Node></Node></Nodes>");
			NestedObjectLoader loader = new NestedObjectLoader();
			loader.ObjectType = typeof(Node);
			loader.Load(path);
			Node[] nodes = loader.Results.Cast<Node>().ToArray();
			Assert.Equal("1:-:root:red 2:1:child:red 3:2:child:blue", string.Join(" ", nodes.Select(n => n.ID + ":" + (n.ParentID == null ? "-" : n.ParentID.ToString()) + ":" + n.Name + ":" + n.Color)));

			File.WriteAllText(path, "<Nodes><Node Size=\"1\"/></Nodes>");
			// An attribute with no matching member throws MemberNotFoundException; a missing file
			// and a loader with no ObjectType each throw their own exception.
			Assert.Throws<Teltania.Exceptions.MemberNotFoundException>(() => loader.Load(path));
			Assert.Throws<Teltania.Exceptions.FileNotFoundException>(() => loader.Load(Path.Combine(mDir, "none.xml")));
			Assert.Throws<Teltania.Exceptions.NullOrEmptyException>(() => new NestedObjectLoader().Load(path));

			// The same loader with another type copies that type's members.
			File.WriteAllText(path, "<Leaves><Leaf ID=\"1\" Label=\"top\"><Leaf ID=\"2\"/></Leaf></Leaves>");
			loader.ObjectType = typeof(Leaf);
			loader.Load(path);
			// Leaf 2 has no Label and takes top from its parent.
			Assert.Equal("1:top 2:top", string.Join(" ", loader.Results.Cast<Leaf>().Select(l => l.ID + ":" + l.Label)));
		}

		[Fact]
		public void ErrorsAreTranslatedAndModulesRegisterTypes()
		{
			Language saved = Language.Current;
			try
			{
				// Inserting a null list fails at Execute, with the default-language text.
				Assert.Equal("Query has no value to process", Assert.Throws<NoValueInQueryException>(() => new InMemoryDatabase().Insert((IList)null).Execute()).Message);
				// Language.Current is static, so finally restores it.
				Language.Current = Vietnamese.Instance;
				Assert.Equal("Query không có dữ liệu để thực thi", Assert.Throws<NoValueInQueryException>(() => NoValueInQueryException.Publish()).Message);
				Assert.Equal("Tập tin cấu hình cơ sở dữ liệu không chỉ rõ <Connection>", Assert.Throws<DataConfigException>(() => DataConfigException.PublishNoConnection("")).Message);
				Assert.Equal("Đối tượng kiểu " + typeof(Person) + " không có thuộc tính [Size]", Assert.Throws<AttributeNotFoundException>(() => AttributeNotFoundException.Publish(typeof(Person), "Size")).Message);
			}
			finally
			{
				Language.Current = saved;
			}

			PeopleModule module = new PeopleModule();
			module.Database = new InMemoryDatabase();
			// RegisterTypes is expected to call OnRegisterTypes with Database set, which registers
			// Person there.
			module.RegisterTypes();
			Assert.Equal(new[] { typeof(Person) }, module.Database.RegisteredTypes);
		}

		private class PagingMsSql : MsSqlDatabase
		{
			public string SelectText(Condition criteria, SelectQuery query)
			{
				StringBuilder buffer = new StringBuilder();
				// Calls the protected builder for a single-type Person select with an empty
				// parameter list, so the SQL text can be read directly.
				BuildSelectOneEntityClause(Mapper.GetEntity(typeof(Person)), Mapper.GetAttributes(typeof(Person)), criteria, buffer, new Teltania.Collections.ArrayList(), query);
				return buffer.ToString();
			}
		}

		private class RecordingMsSql : MsSqlDatabase
		{
			public List<object> Values = new List<object>();

			/// <summary>
			/// Records each parameter value in place of running the command, and reports one row
			/// affected.
			/// </summary>
			protected override int ExecuteNonQuery(System.Data.IDbCommand command, bool disposeCommand)
			{
				foreach (System.Data.IDataParameter param in command.Parameters)
					Values.Add(param.Value);
				return 1;
			}
		}

		[Fact]
		public void SqlDialectsMapTypesAndBuildSelects()
		{
			AttributeMap[] attributes = new ReflectionDataMapper().GetAttributes(typeof(Person));
			AttributeMap age = attributes.First(a => a.ObjectAttribute == "Age");
			AttributeMap name = attributes.First(a => a.ObjectAttribute == "Name");
			MsSqlDialect msSql = new MsSqlDialect();
			AccessDialect access = new AccessDialect();
			// An int maps to int on SQL Server and to long in Access; a string of Size 50 maps to
			// nvarchar.
			Assert.Equal("int", msSql.GetDataAttributeAsString(age));
			Assert.Equal("nvarchar", msSql.GetDataAttributeAsString(name));
			Assert.Equal("long", access.GetDataAttributeAsString(age));
			Assert.Equal(System.Data.SqlDbType.Int, ((System.Data.SqlClient.SqlParameter)msSql.CreateParameter("@Age", typeof(int))).SqlDbType);

			PagingMsSql db = new PagingMsSql();
			string plain = db.SelectText(Condition.Greater("Age", 16), null);
			Assert.Contains("[people]", plain);
			Assert.Contains("Age", plain.Substring(plain.IndexOf("[people]")));
			// Skip is done by numbering the rows and keeping those numbered above 20.
			Assert.Contains("WHERE ResultNum > 20", db.SelectText(null, new SelectQuery().Skip(20).Take(10)));
			// A sorted page is numbered in that order, and comes out in it.
			string page = db.SelectText(null, new SelectQuery().OrderBy("Age").Skip(20).Take(10));
			// The rows are numbered over the requested Age order and the outer query sorts by that
			// number, so the page keeps the Age order; the next assert checks a space follows
			// ORDER BY.
			Assert.Contains("ROW_NUMBER() OVER (ORDER BY Age)", page);
			Assert.DoesNotContain("ORDER BYAge", page);
			Assert.EndsWith("ORDER BY ResultNum", page);

			// A nullable enum is stored as int.
			AttributeMap day = new ReflectionDataMapper().GetAttributes(typeof(Visit)).First(a => a.ObjectAttribute == "Day");
			Assert.Equal("int", msSql.GetDataAttributeAsString(day));

			// A null member is sent as DBNull by an insert and by an update of chosen fields.
			RecordingMsSql recorder = new RecordingMsSql();
			recorder.InsertObjects(new Person(1, null, 30));
			recorder.Update(new Person(1, null, 31)).Fields("Name").Execute();
			// Two DBNull values are expected, one for each command, and no parameter may hold a
			// raw null.
			Assert.Equal(2, recorder.Values.Count(v => v == DBNull.Value));
			Assert.DoesNotContain(null, recorder.Values);
		}
	}
}
