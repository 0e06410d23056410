/*
 * Stacks handler subclasses in which only the Flash level adds behavior, taking a send offset from
 * a "start" request header; StreamingRequestHandler inherits it unchanged.
 */
using System;
using Teltania.Net.Http;

namespace Teltania.Web.Media
{
    class StreamingRequestHandler_iOS : FileHandlerBase
    {
    }

    class StreamingRequestHandler_Android : StreamingRequestHandler_iOS
    {
    }

    class StreamingRequestHandler_Flash : StreamingRequestHandler_Android
    {
        protected override void SendFile(FileSendInfo info)
        {
            IHttpRequest req = info.Context.Request;
            if (req.Headers.ContainsKey("start"))
            {
                try
                {
                    // A non-numeric or overflowing value throws, is caught, and leaves Offset as
                    // it was.
                    info.Offset = long.Parse(req.Headers["start"]);
                }
                catch (Exception /* ignored */) { }
            }
            base.SendFile(info);
        }
    }

    class StreamingRequestHandler : StreamingRequestHandler_Flash
    {
    }
}
