/*
 * Checks that a WorkerThread moves messages from a source queue to a sink queue, calling
 * ProcessMessage for each one. The first two tests queue ten messages before or after starting the
 * worker, wait until the callback has counted ten, then compare queue sizes. The third test only
 * starts and stops a worker on an empty source.
 */
using System.Threading;
using mirorio.util;
using NUnit.Framework;

namespace mirorio.protocols
{
  [TestFixture]
  public class TestWorkerThread : AbstractTest
  {
    private MessageCreator msgCreator;
    private IBlockingQueue<Message> source;
    private IBlockingQueue<Message> sink;
    private int counter;

    [SetUp]
    protected void SetUp()
    {
      base.SetUp();

      this.counter = 0;
      this.source = new BlockingQueueImpl<Message>("source");
      this.sink = new BlockingQueueImpl<Message>("sink");
      this.msgCreator = new MessageCreator("Foo", "127.0.0.1", 9010);
    }

    [TearDown]
    protected void TearDown()
    {
      base.TearDown();
    }

    [Test]
    public void TestProcessingMessages()
    {
      for (int i = 0; i < 10; i++)
      {
        this.source.Put(msgCreator.CreateApplicationMessage(null));
      }

      var worker = new WorkerThread("thread", this.source, this.sink, this.ProcessMessage);
      worker.Start();

      this.waitForProcessedMsgs();
      
      // wait because messages will be stored in sink asynchronously
      Thread.Sleep(200);

      Assert.AreEqual(10, sink.Size());
      Assert.AreEqual(0, source.Size());

      this.sink.Stop();
      this.source.Stop();
      worker.Stop();
    }

    [Test]
    public void TestProcessingMessages2()
    {
      var worker = new WorkerThread("thread", this.source, this.sink, this.ProcessMessage);
      worker.Start();

      for (int i = 0; i < 10; i++)
      {
        this.source.Put(msgCreator.CreateApplicationMessage(null));
      }

      this.waitForProcessedMsgs();

      // wait because messages will be stored in sink asynchronously
      Thread.Sleep(200);

      Assert.AreEqual(10, sink.Size());
      Assert.AreEqual(0, source.Size());
    }

    [Test]
    public void TestStoppingWorkerThreadStopped()
    {
      var worker = new WorkerThread("thread", this.source, this.sink, this.ProcessMessage);
      worker.Start();

      Thread.Sleep(200);
      
      // The source is stopped before the worker, so a worker waiting in Take on it gets
      // BlockingQueueStoppedException.
      this.source.Stop();
      worker.Stop();
    }

    /// <summary>
    /// Runs on the worker thread: it counts under this object's monitor and pulses, so
    /// waitForProcessedMsgs re-checks the count.
    /// </summary>
    private bool ProcessMessage(Message msg)
    {
      lock (this)
      {
        counter++;
        Monitor.Pulse(this);
      }
      return true;
    }

    private void waitForProcessedMsgs()
    {
      lock (this)
      {
        // Waits for exactly ten calls with no timeout, so a worker that processes fewer leaves the
        // test hanging.
        while (counter != 10)
        {
          Monitor.Wait(this);
        }
      }
    }
  }
}
