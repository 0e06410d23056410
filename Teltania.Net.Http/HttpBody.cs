/*
 * Defines the body contract for HTTP messages and an implementation over one ByteStream: Writer
 * appends to that stream, HasData and Length read its length, and the explicit IHasByteArray
 * members expose or replace its backing array.
 */
using System;

using Teltania.IO;

namespace Teltania.Net.Http
{
	public interface IHttpBody
	{
		IContextWriter Writer { get; }
		bool HasData { get; }
		long Length { get; }
	}

	/// <summary>
	/// Body written through Writer into one growing byte region, which IHasByteArray exposes.
	/// </summary>
	public class HttpBody : IHttpBody, IHasByteArray
	{
		private ByteStream mStream = new ByteStream();
		private IContextWriter mWriter;

		public IContextWriter Writer
		{
			get
			{
				// Created once, on first read, so every caller writes through the same writer.
				if (mWriter == null)
					mWriter = new ContextWriter(mStream);
				return mWriter;
			}
		}

		public bool HasData
		{
			get { return mStream.Length > 0; }
		}

		public long Length
		{
			get { return mStream.Length; }
		}

		byte[] IHasByteArray.Buffer
		{
			get { return mStream.Buffer; }
		}

		int IHasByteArray.StartOffset
		{
			get { return mStream.StartOffset; }
		}

		int IHasByteArray.AllocatedSpace
		{
			get { return mStream.AllocatedSpace; }
		}

		void IHasByteArray.AssignBuffer(byte[] buffer, int startOffset, int length)
		{
			mStream.AssignBuffer(buffer, startOffset, length);
		}
	}
}
