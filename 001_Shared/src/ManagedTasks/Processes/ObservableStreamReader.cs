/*
 * Turns a StreamReader into a line sequence, either as a lazy enumerable or as an observable.
 * ToObservableLines reads on the task pool and shares one reading among all its subscribers.
 * ObservableStreamReader starts reading in its constructor and pushes each line into a Subject,
 * then completes or reports the read error.
 */
using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using GarvaRel.Shared;

namespace ManagedTasks.Processes
{
    public static class StreamReaderExtensions
    {
        public static IObservable<string> ToObservableLines(this StreamReader streamReader)
        {
            // Publish plus RefCount makes all concurrent subscribers share a single pass over the
            // reader. The pass starts with the first subscription and is disposed when the last
            // subscriber leaves.
            return streamReader.ToEnumerable().ToObservable(TaskPoolScheduler.Default).Publish().RefCount();
        }

        /// <summary>
        /// Lazy: each ReadLine call happens only when the consumer asks for the next line. The
        /// sequence ends when ReadLine returns null at end of stream.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> ToEnumerable(this StreamReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }
    }

    /// <summary>
    /// Reading begins as soon as the object is built, and the Subject does not replay. A subscriber
    /// therefore receives only the lines read after it attached.
    /// </summary>
    class ObservableStreamReader
    {
        public Subject<string> Subject => subject;
        private readonly Subject<string> subject = new Subject<string>();
        private readonly StreamReader file;

        public ObservableStreamReader(StreamReader file)
        {
            this.file = file;
            ReadToEnd();
        }

        private void ReadToEnd()
        {
            Task.Run(() =>
            {
                try
                {
                    string line;
                    while ((line = file.ReadLine()) != null)
                    {
                        subject.OnNext(line);
                    }
                    subject.OnCompleted();
                }
                catch (Exception e)
                {
                    subject.OnError(e);
                }
            });
        }
    }
}
