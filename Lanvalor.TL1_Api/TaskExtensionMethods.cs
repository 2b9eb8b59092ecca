/*
 * Adds WithCancellation, which awaits a task but throws OperationCanceledException if the token
 * fires first. The inner task is not cancelled by this; otherwise its result or exception is
 * passed on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanvalor.TL1_Api
{
    public static class TaskExtensionMethods
    {
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                if (task != await Task.WhenAny(task, tcs.Task))
                    throw new OperationCanceledException(cancellationToken);
            }
            return await task;
        }
    }
}
