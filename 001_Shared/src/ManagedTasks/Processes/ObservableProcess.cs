/*
 * Runs an external process and publishes each line it writes to standard error to subscribers as
 * it arrives. The same lines are also collected for the Output property. Start returns at once and
 * does the work on a pool task. The task launches the process, links an optional cancellation
 * token that kills it, reads standard error until it ends, then waits for the exit code. A zero
 * exit code runs the caller's callback and completes the stream. Any other exit code, or any
 * exception on the way, reaches subscribers as an error.
 */
using System;
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared;

namespace ManagedTasks.Processes
{
    public static class ObservableProcessExtensions
    {
        public static ObservableProcess AsObservable(this Process process)
        {
            return new ObservableProcess(process);
        }
    }

    /// <summary>
    /// Wraps a process as a hot string stream. Only observers that subscribe before or during Start
    /// see lines as they come, while Output keeps every line read so far.
    /// </summary>
    public class ObservableProcess : IObservable<string>
    {
        private readonly Process process;
        public ProcessStartInfo StartInfo => process.StartInfo;
        /// <summary>
        /// The single channel that every subscriber shares. It gets exactly one terminal signal
        /// from Start's task: either OnCompleted or OnError.
        /// </summary>
        private readonly Subject<string> subject = new Subject<string>();
        private readonly StringBuilder outputBuilder = new StringBuilder();

        public ObservableProcess(Process process)
        {
            this.process = process;
        }

        public string Output => outputBuilder.ToString();

        /// <summary>
        /// Returns this instance so that Start can be chained. Observers should subscribe first,
        /// because lines pushed before a subscription are not replayed to it.
        /// </summary>
        public ObservableProcess Start(Action onComplete, CancellationToken token = default(CancellationToken))
        {
            Task.Run(() =>
            {
                try
                {
                    StartProcess();

                    // The token is registered only after the process has started, so Kill always
                    // has a process to act on. If the token is already cancelled, Register runs
                    // the callback immediately.
                    token.Register(() =>
                    {
                        try
                        {
                            if (!process.HasExited)
                            {
                                process.Kill();
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure to kill the process is only logged, so cancellation never
                            // raises an error into the reading task.
                            Logger.Error("Failed to cancel encoding process: " + e.Message);
                        }
                    });

                    // This loop blocks until standard error reaches end of stream, which normally
                    // happens when the process exits. It ends early if Kill closes the stream.
                    foreach (var line in process.StandardError.ToEnumerable())
                    {
                        outputBuilder.AppendLine(line);
                        subject.OnNext(line);
                    }

                    // Completion is checked only after standard error has been read to the end, so
                    // every line is pushed before OnCompleted or OnError.
                    OnProcessCompleted(onComplete);
                }
                catch (Exception e)
                {
                    subject.OnError(e);
                }
            });
            return this;
        }

        private void StartProcess()
        {
            // Redirection needs UseShellExecute to be false. These settings overwrite whatever the
            // caller put in StartInfo.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.Start();
            // Starts asynchronous reading of standard output, so that stream keeps being consumed
            // while this thread reads standard error line by line.
            process.BeginOutputReadLine();
        }

        private void OnProcessCompleted(Action onComplete)
        {
            try
            {
                process.WaitForExit();

                // onComplete runs before OnCompleted. If it throws, the catch below turns that
                // into OnError instead.
                if (process.ExitCode == 0)
                {
                    onComplete();
                    subject.OnCompleted();
                }
                else
                {
                    throw new ProcessExitedWithErrorException(process.ExitCode);
                }
            }
            catch (Exception e)
            {
                subject.OnError(e);
            }
        }

        public IDisposable Subscribe(IObserver<string> observer)
        {
            return subject.Subscribe(observer);
        }

        public class ProcessExitedWithErrorException : Exception
        {
            public ProcessExitedWithErrorException(int exitCode) : base("Process exited with non zero exit code: " + exitCode)
            {

            }
        }
    }
}
