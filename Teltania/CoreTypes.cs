/*
 * Defines the completion callback that reports a sender and any error.
 */
namespace Teltania
{
    using System;

    public delegate void ActionCallback(object sender, Exception error);
}
