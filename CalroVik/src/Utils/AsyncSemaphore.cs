/*
 * Limits how many callers may proceed at once by handing each WaitAsync caller a task that
 * completes when a slot is theirs. A counter of free slots and a FIFO queue of pending waiters are
 * both guarded by locking the queue. WaitAsync either takes a slot or enqueues a waiter. Release
 * either hands its slot straight to the oldest waiter or returns it to the counter, so each
 * WaitAsync that proceeds should be paired with one Release.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalroVik.Utils
{
    /// <summary>
    /// Async対応のセマフォ
    /// </summary>
    /// <remarks>
    /// マルチタスク処理で、セマフォ操作の排他制御が必要な場合は、このセマフォを使用する事。
    /// </remarks>
    public class AsyncSemaphore
    {
        /// <summary> 現在の取得可能数 </summary>
        private int _currentCnt = 0;

        /// <summary> 完了済みのタスク </summary>
        private TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        /// <summary> 待機処理を行った待機者 </summary>
        private readonly Queue<TaskCompletionSource<bool>> _waiters;

        /// <summary>
        /// Async の排他処理が行えるセマフォのインスタンスを生成する
        /// </summary>
        /// <param name="count">更新可能回数</param>
        internal AsyncSemaphore(int count)
        {
            _waiters = new Queue<TaskCompletionSource<bool>>();
            // One shared task, already completed, is returned to every caller that gets a slot at
            // once, so awaiting it finishes immediately without a new TaskCompletionSource.
            _tcs.SetResult(true);

            // A count of zero is allowed and makes the first WaitAsync wait until a Release.
            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException("InitCnt");
            }
            _currentCnt = count;
        }

        /// <summary>
        /// Async 対応のセマフォを取得する
        /// </summary>
        /// <returns>セマフォ取得したインスタンス</returns>
        internal Task WaitAsync()
        {
            lock (_waiters)
            {
                if (_currentCnt > 0)
                {
                    _currentCnt--;
                    return _tcs.Task;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();
                    _waiters.Enqueue(waiter);
                    // The task stays pending until a Release dequeues this waiter, and waiters are
                    // served in arrival order.
                    return waiter.Task;
                }
            }
        }

        /// <summary>
        /// セマフォを解放する
        /// </summary>
        internal void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (_waiters)
            {
                if (_waiters.Count > 0)
                {
                    // The slot passes directly to this waiter, so the counter is not incremented.
                    toRelease = _waiters.Dequeue();
                }
                else
                {
                    // 現在セマフォを開放した状態にする
                    _currentCnt++;
                }
            }

            if (toRelease != null)
            {
                // Completing the task outside the lock keeps any continuation that runs
                // synchronously from executing while the lock is held.
                toRelease.SetResult(true);
            }
        }
    }
}
