/*
 * One shared, already completed task for methods with nothing to await.
 */
using System.Threading.Tasks;

namespace Jaltelio.DST.Threading
{
    public static class TaskHelper
    {
        public static Task Completed { get; } = Task.FromResult<object>(null);
    }
}
