using System;
using System.Threading.Tasks;

namespace Guidelines.Models.Helpers
{
    public static class AsyncUtil
    {
        /// <summary>
        /// Runs the task on the thread pool and waits for its result, so a synchronous handler on
        /// the UI thread can use it without the continuation needing that thread.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> task) => Task.Run(task).GetAwaiter().GetResult();
    }
}
