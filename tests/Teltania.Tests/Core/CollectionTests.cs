/*
 * Exercises the Teltania collection types: hash dictionaries whose keys collide, integer-keyed
 * dictionaries, null values, lists, stacks, linked lists and the concurrent variants. Each test
 * builds a collection, changes it in a fixed order and asserts counts and contents after each
 * step, so every expected value depends on the calls before it. Dictionary, List, Stack and
 * LinkedList resolve to Teltania.Collections because System.Collections.Generic is not imported.
 * The few System lists used as plain buffers are written with their full names.
 */
using System;
using System.Linq;
using Teltania.Collections;
using Teltania.Exceptions;
using Xunit;

namespace Teltania.Tests.Core
{
    public class CollectionTests
    {
        /// <summary>
        /// Keys that differ but share one hash code.
        /// </summary>
        private sealed class SameHash
        {
            public SameHash(string name) { Name = name; }
            public string Name { get; }
            /// <summary>
            /// Every instance hashes to 7, so any two keys collide and the dictionary must tell
            /// them apart through Equals, which compares Name.
            /// </summary>
            public override int GetHashCode() => 7;
            public override bool Equals(object other) => other is SameHash key && key.Name == Name;
        }

        [Fact]
        public void Dictionary_KeepsKeysWithEqualHashCodesApart()
        {
            var a = new SameHash("a");
            var b = new SameHash("b");
            var dictionary = new Dictionary<SameHash, int>();
            dictionary.Add(a, 1);
            dictionary.Add(b, 2);
            // A new instance equal to a by Name replaces a's value instead of adding a third
            // entry, so the count stays 2 and a reads 10.
            dictionary[new SameHash("a")] = 10;

            Assert.Equal(2, dictionary.Count);
            Assert.Equal(10, dictionary[a]);
            Assert.Equal(2, dictionary[b]);
            // Removing b from a hash chain it shares with a must leave a reachable; the next two
            // asserts check both sides.
            dictionary.Remove(b);
            Assert.False(dictionary.ContainsKey(b));
            Assert.True(dictionary.ContainsKey(a));
            // Add, unlike the indexer, refuses a key that is already present and throws the
            // library's DuplicateKeyException.
            Assert.Throws<DuplicateKeyException>(() => dictionary.Add(new SameHash("a"), 3));
        }

        [Fact]
        public void Dictionary_OverwriteRefreshesValuesAndCloneIsSeparate()
        {
            var dictionary = new Dictionary<string, int>();
            // Stores 200 entries whose values sum to 0+1+...+199 = 19900, which the next line
            // checks through Values.
            for (int i = 0; i < 200; i++)
            {
                dictionary.Add("k" + i, i);
            }
            Assert.Equal(Enumerable.Range(0, 200).Sum(), dictionary.Values.Sum());
            dictionary["k5"] = 1005;
            Assert.Contains(1005, dictionary.Values.ToArray());

            // The clone must hold its own entries: writing k5 on it leaves the original's 1005
            // untouched.
            Dictionary<string, int> clone = dictionary.Clone();
            clone["k5"] = 5;
            Assert.Equal(1005, dictionary["k5"]);
            Assert.Equal(200, clone.Keys.Count);
            // A missing key read through the indexer gives default(int), 0, instead of throwing;
            // with string values, StringDictionary gives null.
            Assert.Equal(0, dictionary["missing"]);
            Assert.Null(new StringDictionary<string>()[".none"]);
        }

        [Fact]
        public void IntDictionary_KeysValuesAndDuplicates()
        {
            var dictionary = new IntDictionary<string>(3);
            // Keys run from -5 to 4, ten in all, including negatives and zero.
            for (int i = -5; i < 5; i++)
            {
                dictionary.Add(i, "v" + i);
            }
            Assert.Equal(10, dictionary.Values.Count);
            dictionary[3] = "three";

            Assert.Contains("three", dictionary.Values.ToArray());
            // Keys is reached through ILookup and yields boxed ints, so they are cast and sorted
            // before comparing; their order is not part of the check.
            ICollection keys = ((ILookup)dictionary).Keys;
            Assert.Equal(10, keys.Count);
            Assert.Equal(Enumerable.Range(-5, 10), keys.Cast<int>().OrderBy(k => k));
            Assert.Throws<DuplicateKeyException>(() => dictionary.Add(-5, "again"));
            dictionary.Remove(-5);
            // After Remove, the indexer reads the missing key as null.
            Assert.Null(dictionary[-5]);
        }

        [Fact]
        public void NullValuesAreFoundAndRemoved()
        {
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("a", null);
            dictionary.Add("b", "x");
            // ContainsValue(null) must match the null stored under a instead of failing on it.
            Assert.True(dictionary.ContainsValue(null));
            Assert.True(dictionary.ContainsValue("x"));
            var ints = new IntDictionary<string>();
            ints.Add(1, null);
            ints.Add(2, "y");
            Assert.True(ints.ContainsValue("y"));
            Assert.False(ints.ContainsValue("z"));

            var list = new LinkedList<string>();
            list.AddLast("a");
            LinkedNode<string> empty = list.AddLast((string)null);
            list.AddLast("b");
            Assert.True(list.Contains("b"));
            // With only one null in the list, FindFirst and FindLast must both return that same
            // node.
            Assert.Same(empty, list.FindFirst(null));
            Assert.Same(empty, list.FindLast(null));
            Assert.True(list.Remove(null));
            Assert.False(list.Contains(null));
        }

        [Fact]
        public void List_AddInsertRemoveSortClone()
        {
            // Starts as c, a; Add appends d at index 2 and returns 2. Insert gives b, c, a, d, and
            // removing d and sorting leaves a, b, c.
            var list = new List<string>(new[] { "c", "a" });
            Assert.Equal(2, list.Add("d"));
            list.Insert(0, "b");
            Assert.True(list.Remove("d"));
            // Index 9 is past the end, so RemoveAt reports false instead of throwing.
            Assert.False(list.RemoveAt(9));
            list.Sort();

            Assert.Equal(new[] { "a", "b", "c" }, list.ToArray());
            Assert.Equal(1, list.IndexOf("b"));
            // Writing the clone's first slot must not change the source list, which keeps a.
            List<string> clone = list.Clone();
            clone[0] = "z";
            Assert.Equal("a", list[0]);
            Assert.Equal(new object[] { "z", "b", "c" }, ((ICollection)clone).Cast<object>());
        }

        [Fact]
        public void Stack_PushesAndPopsInOrder()
        {
            var stack = new Stack<int>();
            stack.Push(1);
            stack.Push(2);
            stack.Push(3);

            // Index 0 is the bottom of the stack, the first value pushed, while Pop and Peek work
            // from the top.
            Assert.Equal(1, stack[0]);
            Assert.Equal(3, stack.Pop());
            Assert.Equal(2, stack.Peek());
            Assert.Equal(2, stack.Count);
            stack.Clear();
            Assert.Throws<InvalidOperationException>(() => stack.Pop());
        }

        [Fact]
        public void LinkedList_AddsFindsAndReverses()
        {
            var list = new LinkedList<int>();
            // Build order: [2]; AddFirst gives [1,2]; AddAfter the 1 node gives [1,5,2]; the list
            // appends 7, giving [1,5,2,7]; the node list prepends 0, giving [0,1,5,2,7]. Reverse
            // then gives 7,2,5,1,0.
            list.AddLast(2);
            LinkedNode<int> first = list.AddFirst(1);
            list.AddAfter(first, 5);
            list.AddLast(new List<int>(new[] { 7 }));
            list.AddFirst(new List<LinkedNode<int>>(new[] { new LinkedNode<int> { Value = 0 } }));
            // FindFirst returns the node object itself, the same one AddFirst handed back.
            Assert.Same(first, list.FindFirst(1));
            list.Reverse();

            var values = new System.Collections.Generic.List<int>();
            for (LinkedNode<int> node = list.FirstNode; node != null; node = node.Next)
            {
                values.Add(node.Value);
            }
            Assert.Equal(new[] { 7, 2, 5, 1, 0 }, values);
        }

        [Fact]
        public void ConcurrentCollections_SeveralItems()
        {
            // Add and the indexer both insert, so the clone has two entries.
            var dictionary = new ConcurrentDictionary<string, int>();
            dictionary.Add("a", 1);
            dictionary["b"] = 2;
            Assert.Equal(2, dictionary.Clone().Count);

            var list = new ConcurrentList<int>();
            // All 100 adds from parallel workers must be kept; their order is not, so the contents
            // are compared after sorting.
            System.Threading.Tasks.Parallel.For(0, 100, i => list.Add(i));
            Assert.Equal(100, list.Count);
            Assert.Equal(Enumerable.Range(0, 100), list.OrderBy(i => i));
            var seen = new System.Collections.Generic.List<string>();
            var names = new ConcurrentList<string>();
            names.Add("a");
            names.Add("b");
            names.Add("c");
            // The test expects that removing a during enumeration neither throws nor changes what
            // this loop sees: all three names are visited.
            foreach (string name in names)
            {
                seen.Add(name);
                names.Remove("a");
            }
            Assert.Equal(new[] { "a", "b", "c" }, seen);

            var queue = new ConcurrentQueue<int>();
            var stack = new ConcurrentStack<int>();
            for (int i = 0; i < 3; i++)
            {
                queue.Enqueue(i);
                stack.Push(i);
            }
            // The queue gives back the first value enqueued, 0, and the stack the last pushed, 2;
            // each then holds two.
            Assert.True(queue.TryDequeue(out int head) && head == 0);
            Assert.True(stack.TryPop(out int top) && top == 2);
            Assert.Equal(2, queue.Count);
            Assert.Equal(2, stack.Count);
        }
    }
}
