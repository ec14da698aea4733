/*
 * Creates a busy indicator asynchronously from a message and an optional cancel callback, which
 * defaults to null.
 */
using System;
using System.Threading.Tasks;

namespace GarvaRel.Shared.ViewModel
{
    public interface IBusyIndicatorFactory
    {
        Task<IBusyIndicator> CreateAsync(string message, Action onCancel = null);
    }
}
