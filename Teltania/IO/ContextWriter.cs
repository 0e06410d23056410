/*
 * A writer over an IByteStream built on ContextWriterBase. The byte-array constructor wraps the
 * array in a FixedByteStream, and the parameterless one creates a new ByteStream. The Default*
 * properties read and set the inherited mDefault* fields. The IContextWriter seek and size members
 * cast mTarget to IByteStream.
 */
using System.Text;

namespace Teltania.IO
{
	// ServiceModel info
	[ImplementContract ( ContractType = typeof ( IContextWriter ), CreationMode = ServiceCreationMode.NewOnEachRequest )]
	public class ContextWriter : ContextWriterBase, IContextWriter
	{
		#region Constructors

		public ContextWriter ( IByteStream target )
			: base ( target )
		{
		}
		public ContextWriter ( byte[] target )
			: this ( new FixedByteStream ( target ) )
		{
		}
		public ContextWriter ( )
			: this ( new ByteStream ( ) )
		{
		}

		#endregion

		public IByteStream Target { get { return mTarget as IByteStream; } set { mTarget = value; } }

		#region IContextWriter Members

		public StringMode DefaultStringMode { get { return mDefaultStringMode; } set { mDefaultStringMode = value; } }
		public NumberMode DefaultNumberMode { get { return mDefaultNumberMode; } set { mDefaultNumberMode = value; } }
		public ArrayLengthMode DefaultArrayLengthMode { get { return mDefaultArrayLengthMode; } set { mDefaultArrayLengthMode = value; } }
		public Encoding DefaultEncoding { get { return mDefaultEncoding; } set { mDefaultEncoding = value; } }


		/// <summary>
		/// These explicit casts need mTarget to be an IByteStream. The Target getter uses as
		/// instead, so it returns null where these members would throw.
		/// </summary>
		bool IContextWriter.CanSeek { get { return ( (IByteStream) mTarget ).CanSeek; } }
		void IContextWriter.Seek ( long offset, SeekFrom origin ) { ( (IByteStream) mTarget ).Seek ( offset, origin ); }

		long IContextWriter.Available { get { return ( (IByteStream) mTarget ).Available; } }
		long IContextWriter.Length { get { return ( (IByteStream) mTarget ).Length; } }
		long IContextWriter.Position { get { return ( (IByteStream) mTarget ).Position; } }
		#endregion

	}
}
