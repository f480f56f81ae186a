/*
 * Two NUnit tests that sleep three seconds and print either the wall-clock time before and after
 * or the elapsed TimeSpan. They assert nothing, so they pass unless something throws.
 */
using System;
using System.Threading;
using NUnit.Framework;

namespace mirorio
{
  [TestFixture]
  public class TestMisc
  {
    [SetUp]
    protected void SetUp()
    {
    }

    [TearDown]
    protected void TearDown()
    {
    }

    [Test]
    public void TestDateTime()
    {
      Console.WriteLine("Time: " + DateTime.Now.ToString());
      Thread.Sleep(3000);
      Console.WriteLine("Time: " + DateTime.Now.ToString());
    }

    [Test]
    public void TestDateTimeDiff()
    {
      DateTime start = DateTime.Now;
      Thread.Sleep(3000);
      DateTime end = DateTime.Now;
      TimeSpan diff = end - start;
      Console.WriteLine("TimeDiff: " + diff);
    }
  }
}
