/*
 * A named unit of work bound to an EventWithStatus. The ExecuteAsync overloads differ only in the
 * update callback, so a lambda with no parameter binds to Func<Task> and a lambda with one
 * parameter binds to Func<bool, Task>.
 */
using GarvaRel.Shared.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.UserTasks
{
    public interface IUserTask
    {
        string Name { get; }
        EventWithStatus Event { get; }
        Task ExecuteAsync(Func<Task> updateEvent, CancellationToken token = new CancellationToken());
        Task ExecuteAsync(Func<bool, Task> updateEvent, CancellationToken token = new CancellationToken());
    }
}
