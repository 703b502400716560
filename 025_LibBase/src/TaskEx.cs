using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lib.Base
{
    public static class TaskEx
    {
        /// <summary>
        /// Completes when every task in the list has completed.
        /// </summary>
        public static Task WhenAll(List<Task> tasks)
        {
            return Task.WhenAll(tasks);
        }
    }
}
