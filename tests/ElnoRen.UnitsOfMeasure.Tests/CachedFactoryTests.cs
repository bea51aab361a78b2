/*
 * Tests CachedFactory through three cases. A result is built once per key, and a lookup that does
 * not ask to create never calls the factory. A factory that throws passes its exception to the
 * caller and to anyone waiting on that key, then leaves the key free again. NextGeneration drops
 * an entry only when it is old enough both in generations and in time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElnoRen.UnitsOfMeasure.Validator;
using Xunit;

namespace ElnoRen.UnitsOfMeasure.Tests
{
  public class CachedFactoryTests
  {
    [Fact]
    public void AResultIsBuiltOnceAndALookupAloneBuildsNothing()
    {
      var calls = 0;
      // The second Get with "other" still returns "value!", so once a result is built the key
      // alone decides it.
      var factory = new CachedFactory<string, string, string>(p => { calls++; return p + "!"; }, 4, TimeSpan.FromMinutes(5));
      // With false the call is a lookup only, and nothing is cached yet.
      Assert.Null(factory.Get("key", "value", false));
      Assert.Equal("value!", factory.Get("key", "value", true));
      Assert.Equal("value!", factory.Get("key", "other", true));
      Assert.Equal("value!", factory.Get("key", null, false));
      Assert.Equal(1, calls);
    }

    [Fact]
    public void AFactoryThatThrowsReleasesItsWaiters()
    {
      var started = new ManualResetEvent(false);
      var release = new ManualResetEvent(false);
      var factory = new CachedFactory<string, string, string>(p =>
                                                                {
                                                                  // started tells the test that the first caller is
                                                                  // inside the factory, and release keeps it there
                                                                  // while the second caller asks for the same key.
                                                                  started.Set();
                                                                  release.WaitOne();
                                                                  throw new InvalidOperationException(p);
                                                                }, 4, TimeSpan.FromMinutes(5));
      var first = Task.Run(() => factory.Get("key", "first", true));
      started.WaitOne();
      var waiter = Task.Run(() => factory.Get("key", "second", true));
      Thread.Sleep(200);
      release.Set();
      Assert.IsType<InvalidOperationException>(Assert.Throws<AggregateException>(() => first.Wait()).InnerException);
      // The waiter fails too instead of blocking; if it hangs, Wait returns false after ten
      // seconds and the assertion fails.
      Assert.NotNull(Assert.Throws<AggregateException>(() => waiter.Wait(TimeSpan.FromSeconds(10))).InnerException);
      // the key is free again: the next caller calls the factory itself
      Assert.Throws<InvalidOperationException>(() => factory.Get("key", "third", true));
    }

    [Fact]
    public void NextGenerationEvictsOnlyEntriesTooOldInGenerationsAndTime()
    {
      var expiring = new CachedFactory<string, string, string>(p => p, 1, TimeSpan.Zero);
      var lasting = new CachedFactory<string, string, string>(p => p, 1, TimeSpan.FromHours(1));
      expiring.Get("key", "value", true);
      lasting.Get("key", "value", true);
      expiring.NextGeneration();
      Thread.Sleep(20);
      // The span is zero and 20 ms have passed, yet after one generation the entry is kept, so
      // time alone does not evict.
      Assert.Equal("value", expiring.Get("key", null, false)); // one generation: kept, and used again
      expiring.NextGeneration();
      expiring.NextGeneration();
      lasting.NextGeneration();
      lasting.NextGeneration();
      lasting.NextGeneration();
      // After three generations the zero-span entry is gone while the one-hour entry stays, so
      // generations alone do not evict either.
      Assert.Null(expiring.Get("key", null, false));
      Assert.Equal("value", lasting.Get("key", null, false));
    }
  }
}
