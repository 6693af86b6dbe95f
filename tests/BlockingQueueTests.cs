/*
 * Checks BlockingQueue's hand-off: items come out in order, and a blocking Dequeue is woken by
 * another thread's item or by the shutdown handle. Empty and timed-out reads give null, and
 * enqueuing after Close throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MIVEFEN.Networking;
using Xunit;

namespace MIVEFEN.Tests
{
	public class BlockingQueueTests
	{
		// 10. main-thread hand-off

		[Fact]
		public void Queue_HandsItemsOverInOrder_WaitsForOne_AndRefusesOnceClosed()
		{
			BlockingQueue<string> queue = new BlockingQueue<string>();
			queue.Enqueue("a");
			queue.Enqueue("b");

			Assert.Equal("a", queue.DequeueNonBlocking());
			Assert.Equal("b", queue.Dequeue());
			Assert.Null(queue.DequeueNonBlocking());

			// Enqueues from another thread after 50 ms, so the Dequeue that follows must block
			// until then.
			Task.Run(() => { Thread.Sleep(50); queue.Enqueue("c"); });
			Assert.Equal("c", queue.Dequeue());

			queue.Close();
			Assert.Throws<ObjectDisposedException>(() => queue.Enqueue("d"));
		}

		[Fact]
		public async Task Dequeue_GivesNullOnTimeoutOrShutdown()
		{
			BlockingQueue<string> queue = new BlockingQueue<string>();
			Assert.Null(queue.Dequeue(50));

			ManualResetEvent shutdown = new ManualResetEvent(false);
			queue.SetShutdownWaitHandle(shutdown);
			Task<string> waiting = Task.Run(() => queue.Dequeue());
			Thread.Sleep(50);
			// Still blocked after 50 ms. Setting the handle releases it with null.
			Assert.False(waiting.IsCompleted);
			shutdown.Set();
			Assert.Null(await waiting);
		}
	}
}
