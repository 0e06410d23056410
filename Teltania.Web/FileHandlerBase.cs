/*
 * Serves a requested file over HTTP, either as one response or as a sequence of chunks. Process
 * decodes and translates the request path, skips paths without an extension, and OnProcess fetches
 * the resource from the file service into a pooled FileSendInfo. ProcessHeaders narrows the byte
 * range from a Range header, DetermineSendStrategy checks whether the remaining bytes fit one
 * buffer, and SendFile then either writes the whole body into the context's response or sends the
 * headers and first chunk itself. In the chunked path each successful send callback calls
 * QueueNextChunk, which schedules SendChunk until Offset reaches TotalLength, then closes the
 * channel if the client did not ask for keep-alive and calls Repool on the info.
 */
using System;
using Teltania.Net;
using Teltania.Net.Http;
using Teltania.IO;
using Teltania.Tasks;
using Teltania.Logging;
using Teltania.Collections;

namespace Teltania.Web {
	public class FileHandlerBase: IHttpRequestHandler {
		// ********** Tracing **********
		protected bool Trace = false;

		// ********** FileSendInfo pool **********
		private ObjectPool<FileSendInfo> mPool = new ObjectPool<FileSendInfo>();


		// ********** Services **********
		protected IPathTranslator mPathTranslator;
		/// <summary>
		/// These must be assigned through the properties below before the first request, because
		/// Process, OnProcess and SendFile use them directly.
		/// </summary>
		protected IFileService mFileService;
		protected IMimeTypes mMimeTypes;

		
		// ********** Properties **********
		public IPathTranslator PathTranslator { get { return mPathTranslator; } set { mPathTranslator = value; } }
		public IFileService FileService { get { return mFileService; } set { mFileService = value; } }
		public IMimeTypes MimeTypes { get { return mMimeTypes; } set { mMimeTypes = value; } }


		// ********** Helper methods **********
		private void SendChunk(FileSendInfo info) {
			// Each later chunk goes out as a body-only response, because the headers already went
			// out with the first chunk in SendFile.
			var r = new BodyOnlyHttpResponse();
			var buffer = info.Buffer;
			int size;

			// read file
			info.Resource.Read(buffer, info.Offset, (int)info.Length, out size);
			r.Body.Writer.WriteBytes(buffer, 0, size);
			// Offset advances by the bytes actually read rather than by Length, so a short read
			// resumes at the right place.
			info.Offset += size;

			// write response headers and first chunk
			info.Context.Channel.Send(r, (sender, message, error) => {
				if (error == null) {
					QueueNextChunk(info);
				} else {
					if (NetSettings.EnableTracing && NetSettings.PublishError) {
						Log.Trace(this, LogType.Information, error, "Could not send chunk -> closing channel");
						Log.Error(error);
					}
					info.Context.Channel.Close();
				}
			});
		}

		private void QueueNextChunk(FileSendInfo info) {
			// The next chunk is the smaller of BufferSize and the bytes left; for example,
			// TotalLength 250000 and Offset 200000 give Length 50000, and Offset 250000 gives 0,
			// which ends the loop.
			if (info.TotalLength - info.Offset > FileSendInfo.BufferSize) {
				info.Length = FileSendInfo.BufferSize;
			} else {
				info.Length = info.TotalLength - info.Offset;
			}

			if (info.Length > 0) {
				// SendChunk runs as a scheduler task with info as its input, so the next read and
				// send happen there and not inside the send callback.
				TaskScheduler.Default.Run<FileSendInfo>(task => SendChunk(task.Input), info).Done();
			} else {
				if (!info.KeepAlive) {
					info.Context.Channel.Close();
				}
				info.Repool();
			}
		}

		protected virtual void ProcessHeaders(FileSendInfo info) {
			var requestHeaders = info.Context.Request.Headers;
			
			// if modified since header
			if (requestHeaders.ContainsKey(HttpRequestHeaderNames.If_Modified_Since)) {
				string ifModifiedSince = requestHeaders[HttpRequestHeaderNames.If_Modified_Since];
				DateTime ms;
				bool notModified = DateTime.TryParse(ifModifiedSince, out ms) && info.Resource.LastModified <= ms;
			}

			// range header (needed by HTML 5 video streaming since Safari & IE downloads a bunch of small files before rendering)
			if (requestHeaders.ContainsKey(HttpRequestHeaderNames.Range)) {
				try {
					// The header is split on '=' and then '-'; for example, "bytes=100-199" gives
					// start 100, end 199 and length 100, while "bytes=100-" leaves an empty end,
					// so length becomes int.MaxValue and is clamped below.
					string range = requestHeaders[HttpRequestHeaderNames.Range];
					string[] rangeParts = range.Split('=');
					string[] rangeBounds = rangeParts[1].Split('-');
					long start = long.Parse(rangeBounds[0]);
					long end;
					long length;
					if (rangeBounds.Length == 2 && long.TryParse(rangeBounds[1], out end)) {
						length = (int)(end - start + 1);
					} else {
						length = int.MaxValue;
					}
					info.Offset = start;
					// Length is the smaller of the requested length and the bytes from start to
					// end of file; for example, TotalLength 150 and start 100 give 50.
					info.Length = (length < info.TotalLength - start) ? length : info.TotalLength - start;
				} catch (Exception ex) {
					if (NetSettings.EnableTracing && NetSettings.PublishError) {
						Log.Trace(this, LogType.Information, ex, "Could not process Range header");
					}
				}
				info.IsPartialContent = true;
			} else {
				info.IsPartialContent = false;
			}
		}

		protected virtual void DetermineSendStrategy(FileSendInfo info) {
			// The remaining length is min(Length, TotalLength - Offset); exactly 100000 bytes is
			// sent at once, while 100001 bytes is sent in chunks.
			long bytesRemainingToSend = (info.Length < info.TotalLength - info.Offset) ? info.Length : info.TotalLength - info.Offset;
			info.SendAllAtOnce = bytesRemainingToSend <= FileSendInfo.BufferSize;

			// decide whether to send all at once or to send in chunks
			if (bytesRemainingToSend > FileSendInfo.BufferSize) {
				info.SendAllAtOnce = false;
			} else {
				info.SendAllAtOnce = true;
			}
		}

		protected virtual void SendFile(FileSendInfo info) {
			// send response
			var response = new HttpResponse();
			// An extension missing from the table falls back to the "default" entry, which must
			// exist in mMimeTypes.
			if (mMimeTypes.ContainsKey(info.FileExtension)) {
				response.Headers[HttpResponseHeaderNames.Content_Type] = mMimeTypes[info.FileExtension];
			} else {
				response.Headers[HttpResponseHeaderNames.Content_Type] = mMimeTypes["default"];
			}
			response.Headers[HttpResponseHeaderNames.Last_Modified] = info.Resource.LastModified.ToRfc822String();
			response.Headers[HttpResponseHeaderNames.ETag] = info.Resource.ETag;

			// if send content & header at once?
			long totalBytesToSend = (info.Length < info.TotalLength - info.Offset) ? info.Length : info.TotalLength - info.Offset;
			if (info.IsPartialContent) {
				response.Status = HttpResponseStatus.PartialContent;
				response.Headers[HttpResponseHeaderNames.Content_Range] = string.Format("bytes {0}-{1}/{2}", info.Offset, info.Offset + totalBytesToSend - 1, info.TotalLength);
			}
			if (info.SendAllAtOnce) {
				var buffer = info.Buffer;
				int size;

				// In the single-buffer path the body is placed on the context's Response, and this
				// handler sends nothing itself.
				info.Resource.Read(buffer, info.Offset, (int)info.Length, out size);
				response.Body.Writer.WriteBytes(buffer, 0, size);
			    info.Context.Response = response;

				// don't need this object anymore
				info.Repool();
			// start flushing the stream in chunks
			} else {
				response.Headers[HttpResponseHeaderNames.Accept_Ranges] = "bytes";
				response.Headers[HttpResponseHeaderNames.Content_Length] = totalBytesToSend.ToString();
				// TotalLength is moved to the end of the range, so QueueNextChunk stops there
				// rather than at the end of the file.
				info.TotalLength = info.Offset + totalBytesToSend; // the chunks stop at the end of the range

				info.Length = FileSendInfo.BufferSize;
				var buffer = info.Buffer;
				int size;
				info.Resource.Read(buffer, info.Offset, FileSendInfo.BufferSize, out size);
				response.Body.Writer.WriteBytes(buffer, 0, size);
				info.Offset += size;

				// AutoSend is turned off and the response is sent here through the channel;
				// info.KeepAlive, read in OnProcess, still decides the final close.
				info.Context.Request.Headers[HttpRequestHeaderNames.Connection] = HttpConnectionValues.KeepAlive;
				info.Context.AutoSend = false;
				info.Context.Response = response;
				info.Context.Channel.Send(response, (sender, message, error) => {
					if (error == null) {
						if (Trace) {
							Log.Debug("First chunk sent successfully, sending the next chunk");
						}
						QueueNextChunk(info);
					} else {
						if (NetSettings.EnableTracing && NetSettings.PublishError) {
							Log.Trace(this, LogType.Information, error, "Could not send response header + first chunk -> closing channel");
							Log.Error(error);
						}
						info.Context.Channel.Close();
					}
				});
			}
		}

		protected virtual void OnProcess(IHttpRequestHandlingContext context, string localFilePath, string fileExtension) {
			// send file if we are allowed to
			var result = mFileService.Get(localFilePath);
			if (result != null) {
				// The info is filled for the whole file; ProcessHeaders may then narrow Offset and
				// Length.
				FileSendInfo info = this.mPool.Allocate();
				info.Context = context;
				info.FileExtension = fileExtension;
				info.AbsoluteLocalFilePath = localFilePath;
				info.TotalLength = result.Size;
				info.Offset = 0;
				info.Length = result.Size;
				info.KeepAlive = context.Request.KeepAlive;
				info.Resource = result;

				ProcessHeaders(info);

				// AutoSend defaults to true; an override of ProcessHeaders or
				// DetermineSendStrategy can clear it to stop the default send.
				if (info.AutoSend) {
					DetermineSendStrategy(info);
				}

				// no outgoing http headers have been added yet
				if (info.AutoSend) {
					SendFile(info);
				}
			}
		}

		void IHttpRequestHandler.Process(IHttpRequestHandlingContext context) {
			// The path is URL-decoded, mapped to a local path, and its extension lowercased; for
			// example, "/docs/Readme.TXT" yields ".txt", and a path with no extension is ignored
			// by this handler.
			string path = UrlEscape.Decode(context.Request.Path);
			path = mPathTranslator.Translate(path);
			var fileExtension = System.IO.Path.GetExtension(path).ToLowerInvariant();

			if (!string.IsNullOrEmpty(fileExtension)) {
				OnProcess(context, path, fileExtension);
			}
		}
	}
}
