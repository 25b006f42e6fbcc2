using System;
using System.Threading;
using System.Threading.Tasks;
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class TaskQueueTests
    {
        [Fact]
        public void EveryAddedTaskRunsAndDisposeEndsTheWorkers()
        {
            using (var done = new CountdownEvent(20))
            {
                var queue = new TaskQueue(2);
                // A task that throws ends neither its worker nor the process.
                queue.AddTask(() => throw new InvalidOperationException());
                queue.AddTask(() => throw new InvalidOperationException());
                for (int i = 0; i < 20; i++)
                {
                    queue.AddTask(() => done.Signal());
                }
                Assert.True(done.Wait(5000));
                // Dispose joins both workers, so it returns only once they have ended.
                Assert.True(Task.Run(() => queue.Dispose()).Wait(5000));
            }
        }
    }
}
