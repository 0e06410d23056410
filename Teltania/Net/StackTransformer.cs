/*
 * Stack of message transformers that itself acts as one transformer, running its members in
 * sequence and feeding each output into the next. Between steps, a collection is mapped element by
 * element and flattened. The run order can be reversed.
 */
namespace Teltania.Net
{
    using System.Collections.Generic;
    using Teltania;
    using Teltania.Collections;
    using Teltania.Net;

    public class StackTransformer : StackBase<IMessageTransformer>, IMessageTransformer
    {
        /// <summary>
        /// Defaults to index order, so the first member runs first.
        /// </summary>
        private bool _reverseOrder = false;

        public StackTransformer()
            : base() { }

        protected StackTransformer(int initialCapacity)
            : base(initialCapacity) { }

        public bool ReverseOrder
        {
            get { return _reverseOrder; }
            set { _reverseOrder = value; }
        }

        /// <summary>
        /// Returns a StackTransformer so that instances created by the base stack keep the
        /// transformer type.
        /// </summary>
        protected override StackBase<IMessageTransformer> OnCreateNewInstance(int capacity)
        {
            return new StackTransformer(capacity);
        }

        /// <summary>
        /// Applies one transformer; a collection input is mapped element by element and any
        /// collection outputs are flattened into one list, so {a, b} where b yields {c, d} becomes
        /// {a', c, d}. An element whose output is null is dropped.
        /// </summary>
        private object DoTransform(IMessageTransformer transformer, IChannel channel, object input)
        {
            object output;

            if (input is ICollection)
            {
                List out_l = new List();
                ICollection in_l = (ICollection)input;

                for (int k = 0; k < in_l.Count; k++)
                {
                    output = transformer.Transform(channel, in_l[k]);

                    if (output is ICollection)
                    {
                        ICollection out_sub = (ICollection)output;
                        foreach (object entry in out_sub)
                            out_l.Add(entry);
                    }
                    else if (output != null)
                        out_l.Add(output);
                }

                output = out_l;
            }
            else
                output = transformer.Transform(channel, input);

            return output;
        }

        /// <summary>
        /// With members [A, B] the result is B(A(message)), or A(B(message)) when ReverseOrder is
        /// set. An empty stack returns the message unchanged.
        /// </summary>
        public object Transform(IChannel channel, object message)
        {
            object temp = message;
            int length = this.Count;

            if (!_reverseOrder)
            {
                for (int i = 0; i < length; i++)
                {
                    temp = DoTransform(this[i], channel, temp);
                    // A null result ends the chain and is returned. A collection whose elements
                    // all map to null becomes an empty list instead, so later transformers still
                    // run.
                    if (temp == null)
                        break;
                }
            }
            else
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    temp = DoTransform(this[i], channel, temp);
                    if (temp == null)
                        break;
                }
            }

            return temp;
        }
    }
}
