using System.Threading;

namespace MIVEFEN.Networking
{
    /// <summary>
    /// Queue that hands items from any thread to a consumer; the dequeue methods return null when
    /// there is nothing to give.
    /// </summary>
    public interface IBlockingQueue<T>
    {
        void Enqueue(T message);

        T DequeueNonBlocking();

        T Dequeue();

        T Dequeue(int timeout);

        IBlockingQueue<T> GetForNewPeer();

        void SetShutdownWaitHandle(EventWaitHandle shutdownHandle);

        void Close();
    }
}
