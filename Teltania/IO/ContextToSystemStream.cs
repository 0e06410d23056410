/*
 * Presents a context reader and a context writer as one System.IO.Stream: Read goes to
 * Source.ReadBytes, and Write and Flush go to Target. CanRead and CanWrite only check that the
 * matching side is set. CanSeek, Seek, Position and Length ask Source when it is an
 * IContextReader, and otherwise ask Target when it is an IContextWriter. When both are set and
 * seekable, the writer's position is never consulted. SetLength does nothing and setting Position
 * throws NotSupportedException.
 */
using System;

namespace Teltania.IO
{
	public class ContextToSystemStream : System.IO.Stream
	{
		/// <summary>
		/// Either side may be null; each member checks the side it uses.
		/// </summary>
		private IContextReaderBase mSource;
		private IContextWriterBase mTarget;

		public ContextToSystemStream ( )
		{
		}

		#region Properties

		public IContextReaderBase Source { get { return mSource; } set { mSource = value; } }
		public IContextWriterBase Target { get { return mTarget; } set { mTarget = value; } }

		#region Stream Overrides

		public override bool CanRead
		{
			get
			{
				// If mSource isn't null, we can read
				return !( mSource == null );
			}
		}

		public override bool CanSeek
		{
			get
			{
				// A seekable Source decides, otherwise a seekable Target does.
				bool result;

				if ( mSource is IContextReader )
				{
					result = ( (IContextReader) mSource ).CanSeek;
				}
				else if ( mTarget is IContextWriter )
				{
					result = ( (IContextWriter) mTarget ).CanSeek;
				}
				else
				{
					result = false;
				}

				return result;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return !( mTarget == null );
			}
		}

		/// <summary>
		/// Maps each SeekOrigin one to one onto SeekFrom and returns the position the moved side
		/// reports afterwards. With neither side seekable it throws a plain Exception.
		/// </summary>
		public override long Seek ( long offset, System.IO.SeekOrigin origin )
		{
			long result = 0;

			if ( mSource is IContextReader )
			{
				switch ( origin )
				{
					case System.IO.SeekOrigin.Begin:
						( (IContextReader) mSource ).Seek ( offset, SeekFrom.Begin );
						break;

					case System.IO.SeekOrigin.Current:
						( (IContextReader) mSource ).Seek ( offset, SeekFrom.Current );
						break;

					case System.IO.SeekOrigin.End:
						( (IContextReader) mSource ).Seek ( offset, SeekFrom.End );
						break;

					default:
						throw new NotSupportedException ( );
				}

				result = ( (IContextReader) mSource ).Position;
			}
			else if ( mTarget is IContextWriter )
			{
				switch ( origin )
				{
					case System.IO.SeekOrigin.Begin:
						( (IContextWriter) mTarget ).Seek ( offset, SeekFrom.Begin );
						break;

					case System.IO.SeekOrigin.Current:
						( (IContextWriter) mTarget ).Seek ( offset, SeekFrom.Current );
						break;

					case System.IO.SeekOrigin.End:
						( (IContextWriter) mTarget ).Seek ( offset, SeekFrom.End );
						break;

					default:
						throw new NotSupportedException ( );
				}

				result = ( (IContextWriter) mTarget ).Position;
			}
			else
			{
				throw ( new Exception ( "Cannot seek a stream that doesn't support seek" ) );
			}



			return result;

		}

		/// <summary>
		/// Ignores the value, so callers cannot truncate or extend the data through this wrapper.
		/// </summary>
		public override void SetLength ( long value )
		{
		}

		public override long Position
		{
			get
			{
				long pos = -1;

				// Like CanSeek and Seek, Source decides, and it returns -1 when neither side can
				// tell its position.
				if ( mSource is IContextReader )
				{
					pos = ( (IContextReader) mSource ).Position;
				}
				else if ( mTarget is IContextWriter )
				{
					pos = ( (IContextWriter) mTarget ).Position;
				}

				return pos;
			}
			set
			{
				throw new NotSupportedException ( );
			}
		}

		public override long Length
		{
			get
			{
				long length = 0;

				// Returns 0 when neither side is an IContextReader or IContextWriter.
				if ( mSource is IContextReader )
				{
					length = ( (IContextReader) mSource ).Length;
				}
				else if ( mTarget is IContextWriter )
				{
					length = ( (IContextWriter) mTarget ).Length;
				}

				return length;
			}
		}

		public override void Flush ( )
		{
			// A read-only wrapper has nothing to flush.
			if ( mTarget != null )
			{
				mTarget.Flush ( );
			}
		}

		/// <summary>
		/// Returns the count Source.ReadBytes gives. Without a Source it throws a plain Exception
		/// rather than returning 0.
		/// </summary>
		public override int Read ( byte[] buffer, int offset, int count )
		{
			int result;

			if ( mSource != null )
			{
				result = mSource.ReadBytes ( buffer, offset, count );
			}
			else
			{
				throw ( new Exception ( "Target accepts no bytes" ) );
			}

			return result;
		}

		public override void Write ( byte[] buffer, int offset, int count )
		{
			if ( mTarget != null )
			{
				mTarget.WriteBytes ( buffer, offset, count );
			}
			else
			{
				throw ( new Exception ( "Target accepts no bytes" ) );
			}
		}

		#endregion

		#endregion
	}
}
