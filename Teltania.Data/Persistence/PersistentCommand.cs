/*
 * Base for queued persistence commands, holding a creation time, a status marked savable and an
 * optional error.
 */
using System;

namespace Teltania.Data.Persistence
{
  public class PersistentCommand
  {
    private DateTime mTimeStamp;
    private PersistentCommandStatus mStatus;
    private Exception mError;

    public DateTime TimeStamp
    {
      get { return mTimeStamp; }
      set { mTimeStamp = value; }
    }

    [Teltania.SavableAttribute]
    public PersistentCommandStatus Status
    {
      get { return mStatus; }
      set { mStatus = value; }
    }

    public Exception Error
    {
      get { return mError; }
      set { mError = value; }
    }

    public PersistentCommand()
    {
      // Local time at construction; the setter can overwrite it.
      mTimeStamp = DateTime.Now;
    }
  }
}
