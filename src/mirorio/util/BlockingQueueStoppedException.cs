using System;

namespace mirorio.util
{
  /// <summary>
  /// Exception class which will be thrown if someone tries to take an element from a stopped queue.
  /// </summary>
  public class BlockingQueueStoppedException : Exception
  {
    /// <summary>
    /// GroupMember.Receive catches this exception to end its receiver loop.
    /// </summary>
    public BlockingQueueStoppedException(string message) : base(message)
    {
    }
  }
}
