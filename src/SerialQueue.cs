using System;
using System.Threading.Tasks;

namespace Ralnomex.AppConnect
{
    // Runs each job after the one before, in order, off the caller's thread; a job that throws does not stop the ones after it.
    internal class SerialQueue
    {
        public void Enqueue(Action action)
        {
            Enqueue(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        public void Enqueue(Func<Task> job)
        {
            lock (_lock)
            {
                _last = _last.ContinueWith(async _ =>
                {
                    try
                    {
                        await job();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error in queued job: " + e.Message);
                    }
                }, TaskScheduler.Default).Unwrap();
            }
        }

        private readonly object _lock = new object();
        private Task _last = Task.CompletedTask;
    }
}
