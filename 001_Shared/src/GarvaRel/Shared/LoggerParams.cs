/*
 * Fluent builder for one log entry: a message, key/value parameters in call order and an optional
 * exception. Each With method returns the same instance, so the calls can be chained. Logger's
 * overloads log the result of ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaRel.Shared
{
    public class LoggerParams
    {
        private string message;
        private Exception exception;
        private readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();

        public static LoggerParams Create(string message)
        {
            return new LoggerParams().WithMessage(message);
        }

        public LoggerParams WithMessage(string message)
        {
            this.message = message;
            return this;
        }

        /// <summary>
        /// Duplicate keys are kept, and each appears in the output in the order it was added.
        /// </summary>
        public LoggerParams WithParam(string key, object value)
        {
            parameters.Add(new KeyValuePair<string, object>(key, value));
            return this;
        }

        public LoggerParams WithExcpetion(Exception exception)
        {
            this.exception = exception;
            return this;
        }

        /// <summary>
        /// Resets every part so the instance can be reused for another entry.
        /// </summary>
        public void Clear()
        {
            message = null;
            exception = null;
            parameters.Clear();
        }

        public override string ToString()
        {
            // A null message starts as empty text. Example: message "Sync failed", params id=3 and
            // count=2, and an exception give "Sync failed id=3, count=2" followed by a space and
            // the exception text.
            var text = message ?? string.Empty;
            if (parameters.Count > 0)
            {
                text += " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            }
            if (exception != null)
            {
                text += " " + exception;
            }
            return text;
        }
    }
}
