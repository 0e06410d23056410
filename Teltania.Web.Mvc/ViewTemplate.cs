/*
 * Base for generated views: a caller sets Model and Writer, then calls Execute, whose body emits
 * output through Write, which HTML-encodes, and WriteLiteral, which does not. WriteAttribute
 * builds an attribute from tuple parts, and AttributeValue's implicit conversions let tuples stand
 * in for those parts.
 */
using System;
using System.IO;
using System.Net;

namespace Teltania.Web.Mvc
{
    /// <summary>
    /// Base class of every compiled view. Razor's generated code overrides Execute and writes
    /// through Write (HTML-encoded), WriteLiteral and WriteAttribute.
    /// </summary>
    public abstract class ViewTemplate
    {
        private dynamic mModel;
        private TextWriter mWriter;

        public dynamic Model
        {
            get { return mModel; }
            set { mModel = value; }
        }

        public TextWriter Writer
        {
            get { return mWriter; }
            set { mWriter = value; }
        }

        public abstract void Execute();

        /// <summary>
        /// Null writes nothing; any other value is turned to text with ToString and then
        /// HTML-encoded, so "a&lt;b" is written as "a&amp;lt;b".
        /// </summary>
        public virtual void Write(object value)
        {
            if (value != null)
                mWriter.Write(WebUtility.HtmlEncode(value.ToString()));
        }

        public virtual void WriteLiteral(object value)
        {
            mWriter.Write(value);
        }

        /// <summary>
        /// Output is the prefix, then each part's own prefix and value, then the suffix: prefix '
        /// class="', parts ("", "a", literal) and (" ", "b", not literal), and suffix '"' give '
        /// class="a b"'.
        /// </summary>
        public virtual void WriteAttribute(String name, Tuple<String, Int32> prefix, Tuple<String, Int32> suffix, params AttributeValue[] values)
        {
            WriteLiteral(prefix.Item1);
            foreach (AttributeValue value in values)
            {
                WriteLiteral(value.Prefix.Item1);
                // Non-literal values go through Write, so they are encoded and a null value writes
                // nothing.
                if (value.Literal)
                    WriteLiteral(value.Value.Item1);
                else
                    Write(value.Value.Item1);
            }
            WriteLiteral(suffix.Item1);
        }
    }

    /// <summary>
    /// One part of an attribute value as Razor generates it: the text before it, the value and
    /// whether the value is literal markup.
    /// </summary>
    public class AttributeValue
    {
        private Tuple<String, Int32> mPrefix;
        private Tuple<object, Int32> mValue;
        private bool mLiteral;

        public AttributeValue(Tuple<String, Int32> prefix, Tuple<object, Int32> value, bool literal)
        {
            mPrefix = prefix;
            mValue = value;
            mLiteral = literal;
        }

        public Tuple<String, Int32> Prefix
        {
            get { return mPrefix; }
        }

        public Tuple<object, Int32> Value
        {
            get { return mValue; }
        }

        public bool Literal
        {
            get { return mLiteral; }
        }

        public static implicit operator AttributeValue(Tuple<Tuple<String, Int32>, Tuple<object, Int32>, bool> value)
        {
            return new AttributeValue(value.Item1, value.Item2, value.Item3);
        }

        /// <summary>
        /// A string value is rewrapped as an object tuple that keeps the same position.
        /// </summary>
        public static implicit operator AttributeValue(Tuple<Tuple<String, Int32>, Tuple<String, Int32>, bool> value)
        {
            return new AttributeValue(value.Item1, new Tuple<object, Int32>(value.Item2.Item1, value.Item2.Item2), value.Item3);
        }
    }
}
