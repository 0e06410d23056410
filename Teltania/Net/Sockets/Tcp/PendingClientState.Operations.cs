/*
 * Runs the socket work for one connection. Read takes a pooled argument object and a pooled
 * receive buffer, then hands the filled buffer to the per-call callback and the engine's Received
 * hook. With RepeatRead set, it reads again. Send queues message and callback pairs under a lock
 * on the queue. The isSending flag lets only one caller drain the queue, so messages go out one at
 * a time in queue order. A partial send is resumed on the same argument object before the next
 * message starts. Close uses the same lock, so the socket is shut down only once.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Teltania;
using Teltania.IO;
using Teltania.Net;
using Teltania.Net.Sockets;

#region Contexts

/// <summary>
/// One connection's socket work, shared by the server and the client engine: reads into pooled
/// buffers, sends one after another in the order given, and closes once. The engine fills the
/// fields below and names what its events report as Sender.
/// </summary>
internal sealed partial class PendingClientState
{
    /// <summary>
    /// Used when ReceiveBufferSize is zero or negative; a setting of 0 gives 8192-byte receive
    /// buffers.
    /// </summary>
    private const int DefaultReceiveBufferSize = 8192;

    /// <summary>
    /// Read and SendNext allocate argument objects from these pools, and the completion handlers
    /// repool them.
    /// </summary>
    private SocketEventArgsPool receiveArgsPool;
    private SocketEventArgsPool sendArgsPool;
    /// <summary>
    /// Pending sends with their per-message callbacks, in arrival order; its lock also guards
    /// isSending and the closing flag.
    /// </summary>
    private readonly Queue<KeyValuePair<IBinaryBufferMessage, MessageCallback>> sendQueue = new Queue<KeyValuePair<IBinaryBufferMessage, MessageCallback>>();
    /// <summary>
    /// True while one caller is draining the queue; Send sets it, and SendNext clears it only when
    /// the queue is empty.
    /// </summary>
    private bool isSending;
    /// <summary>
    /// The latest Read callback, reused when RepeatRead starts the next read.
    /// </summary>
    private MessageCallback readCallback;

    /// <summary>
    /// The engine sets these before any Read, Send or Close; Sender is the first argument of every
    /// callback.
    /// </summary>
    internal Socket Socket;
    internal object Sender;
    internal IBinaryBufferPool<PooledBufferMessage> ReceiveBufferPool;
    internal int ReceiveBufferSize;
    internal bool RepeatRead;
    /// <summary>
    /// These flags decide, per outcome, whether the message goes back to its pool; with a flag off,
    /// the message is left to whoever holds it.
    /// </summary>
    internal bool RepoolAfterReadSucceeded;
    internal bool RepoolAfterReadFailed;
    internal bool RepoolAfterSendSucceeded;
    internal bool RepoolAfterSendFailed;
    /// <summary>
    /// Received, Sent and Closed are called without a null check, so the engine must set all three.
    /// </summary>
    internal MessageCallback Received;
    internal MessageCallback Sent;
    internal ActionCallback Closed;

    /// <summary>
    /// When ReceiveAsync returns false, Completed is not raised, so ReceiveCompleted is called
    /// directly on this thread.
    /// </summary>
    internal void Read(MessageCallback callback)
    {
        readCallback = callback;
        PooledSocketEventArgs args = receiveArgsPool.Allocate();
        PooledBufferMessage message = ReceiveBufferPool.Allocate(ReceiveBufferSize > 0 ? ReceiveBufferSize : DefaultReceiveBufferSize);
        IHasByteArray bytes = message;
        // _client links the args to this connection while they are checked out; UserToken carries
        // the message to the completion handler.
        args._client = this;
        args.UserToken = message;
        // The receive may fill the whole allocated region from StartOffset, not only the requested
        // size.
        args.SetBuffer(bytes.Buffer, bytes.StartOffset, bytes.AllocatedSpace);
        args.Completed += ReceiveCompleted;
        try
        {
            if (!Socket.ReceiveAsync(args))
                ReceiveCompleted(Socket, args);
        }
        catch (Exception ex)
        {
            // When ReceiveAsync throws, no completion follows, so the handler is unhooked and the
            // args are repooled before the connection closes with the exception.
            args.Completed -= ReceiveCompleted;
            args.Repool();
            Close(ex, null);
        }
    }

    /// <summary>
    /// Bytes go out as one PooledBufferMessage; with a zero count or an error the connection is
    /// closed.
    /// </summary>
    private void ReceiveCompleted(object sender, SocketAsyncEventArgs e)
    {
        // The results are copied out before the args are cleared and repooled, so the args can
        // serve another operation while the callbacks run.
        PooledSocketEventArgs args = (PooledSocketEventArgs)e;
        PooledBufferMessage message = (PooledBufferMessage)args.UserToken;
        int count = args.BytesTransferred;
        SocketError error = args.SocketError;
        args.Completed -= ReceiveCompleted;
        args.UserToken = null;
        args.SetBuffer(null, 0, 0);
        args.Repool();

        // A count of 0 with Success means the peer ended its side; this goes to Close with a null
        // error.
        if (error == SocketError.Success && count > 0)
        {
            // For example, 512 bytes read into an 8192-byte buffer gives a count of 512.
            message.SetCount(count);
            if (readCallback != null)
                readCallback(Sender, message, null);
            Received(Sender, message, null);
            if (RepoolAfterReadSucceeded)
                message.ReturnToPool();
            // The closing check ends the loop once Close has run, including a Close made from
            // inside a callback.
            if (RepeatRead && !IsClosing)
                Read(readCallback);
        }
        else
        {
            if (RepoolAfterReadFailed)
                message.ReturnToPool();
            Close(error == SocketError.Success ? null : new SocketErrorException(error), null);
        }
    }

    /// <summary>
    /// Only the caller that finds no send in progress calls SendNext; later callers just enqueue,
    /// and the running sender picks up their messages.
    /// </summary>
    internal void Send(IBinaryBufferMessage message, MessageCallback callback)
    {
        lock (sendQueue)
        {
            sendQueue.Enqueue(new KeyValuePair<IBinaryBufferMessage, MessageCallback>(message, callback));
            if (isSending)
                return;
            isSending = true;
        }
        SendNext();
    }

    /// <summary>
    /// The empty check and the clearing of isSending happen under the same lock as Send's enqueue,
    /// so no queued message is left without a sender.
    /// </summary>
    private void SendNext()
    {
        KeyValuePair<IBinaryBufferMessage, MessageCallback> job;
        lock (sendQueue)
        {
            if (sendQueue.Count == 0)
            {
                isSending = false;
                return;
            }
            job = sendQueue.Dequeue();
        }
        // The job's range from Offset for Count bytes is sent, and FinishSend reads the job back
        // from UserToken.
        PooledSocketEventArgs args = sendArgsPool.Allocate();
        args._client = this;
        args.UserToken = job;
        args.SetBuffer(job.Key.Buffer, job.Key.Offset, job.Key.Count);
        args.Completed += SendCompleted;
        StartSend(args);
    }

    /// <summary>
    /// Used for the first attempt and for each resumed partial send; an exception ends the job with
    /// that error.
    /// </summary>
    private void StartSend(PooledSocketEventArgs args)
    {
        try
        {
            if (!Socket.SendAsync(args))
                SendCompleted(Socket, args);
        }
        catch (Exception ex)
        {
            FinishSend(args, ex);
        }
    }

    /// <summary>
    /// A partial send goes on with the rest of the bytes before the next message starts.
    /// </summary>
    private void SendCompleted(object sender, SocketAsyncEventArgs e)
    {
        PooledSocketEventArgs args = (PooledSocketEventArgs)e;
        // For example, a Count of 1000 with 600 bytes sent moves the buffer to Offset+600 with 400
        // bytes left and sends again on the same args.
        if (e.SocketError == SocketError.Success && e.BytesTransferred > 0 && e.BytesTransferred < e.Count)
        {
            e.SetBuffer(e.Offset + e.BytesTransferred, e.Count - e.BytesTransferred);
            StartSend(args);
            return;
        }
        // Full sends and zero-byte successes finish here with a null error.
        FinishSend(args, e.SocketError == SocketError.Success ? null : new SocketErrorException(e.SocketError));
    }

    /// <summary>
    /// The args are repooled before any callback. Then the job callback and the Sent hook get the
    /// same error, and the queue goes on even after a failed send.
    /// </summary>
    private void FinishSend(PooledSocketEventArgs args, Exception error)
    {
        KeyValuePair<IBinaryBufferMessage, MessageCallback> job = (KeyValuePair<IBinaryBufferMessage, MessageCallback>)args.UserToken;
        args.Completed -= SendCompleted;
        args.UserToken = null;
        args.SetBuffer(null, 0, 0);
        args.Repool();

        if (job.Value != null)
            job.Value(Sender, job.Key, error);
        Sent(Sender, job.Key, error);
        // Only messages that implement IPoolableObject can be repooled; the flag is chosen by the
        // outcome.
        IPoolableObject pooled = job.Key as IPoolableObject;
        if (pooled != null && (error == null ? RepoolAfterSendSucceeded : RepoolAfterSendFailed))
            pooled.Repool();
        // When sends complete synchronously, the chain continues through nested calls on this
        // thread.
        SendNext();
    }

    /// <summary>
    /// Only the first close shuts the socket and reports it; a later one just calls back.
    /// </summary>
    internal void Close(Exception error, ActionCallback callback)
    {
        // Testing and setting the closing flag under the queue lock lets only one caller go on.
        lock (sendQueue)
        {
            if (IsClosing)
            {
                // A repeated close calls back with a null error, even if the first close had one.
                if (callback != null)
                    callback(Sender, null);
                return;
            }
            IsClosing = true;
        }
        try
        {
            // Shutdown can throw on a socket that is not connected; this is ignored so Close still
            // runs.
            Socket.Shutdown(SocketShutdown.Both);
        }
        catch (Exception)
        {
        }
        Socket.Close();
        // The caller's callback runs before the Closed hook.
        if (callback != null)
            callback(Sender, error);
        Closed(Sender, error);
    }
}

#endregion Contexts
