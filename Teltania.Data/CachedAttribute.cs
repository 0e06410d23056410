/*
 * Class-level attribute holding a cache mode and a time-out; each constructor sets one or both
 * values, and anything not given keeps its default, which is 0 for the time-out.
 */
using System;

namespace Teltania.Data
{
  [AttributeUsage(AttributeTargets.Class)]
  public class CachedAttribute : Attribute
  {
    private CacheMode mMode;
    private int mTimeOut;

    public CacheMode Mode
    {
      get { return mMode; }
      set { mMode = value; }
    }

    public int TimeOut
    {
      get { return mTimeOut; }
      // A negative value is ignored, so the previous time-out stays.
      set { if (value >= 0) mTimeOut = value; }
    }
    
    public CachedAttribute()
		{
    }

    public CachedAttribute(CacheMode mode)
    {
      mMode = mode;
    }

    public CachedAttribute(int timeOut)
    {
      mTimeOut = timeOut;
    }

    public CachedAttribute(CacheMode mode, int timeOut)
    {
      mMode = mode;
      mTimeOut = timeOut;
    }
  }
}
