/*
 * Runs configuration-change prompts through one shared queue. Callers such as
 * OrganizationConnection queue a request by type and then call ExecuteNextOperation. That method
 * dequeues one request, awaits the prompt resolved from DiContainer for that type, and calls
 * itself again until the queue is empty. The isExecuting flag is read and written under the
 * queue's lock, so a second caller cannot start a prompt while one is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.JailbreakDetection;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Shared.Utils
{
    // Shows the "configuration changed" prompts one at a time, in the order they were queued.
    public class ChangeConfigurationManager
    {
        /// <summary>
        /// These request type values are matched in ExecuteAsync; any other value is logged as a
        /// warning and skipped.
        /// </summary>
        public const string JailbreakProtection = "jailbreakprotection";
        public const string UserAuthentication = "userauthentication";
        public const string LocationWithResponse = "locationwithresponse";

        private readonly Queue<ReadChangeInConfigurationSetting> operations = new Queue<ReadChangeInConfigurationSetting>();
        private bool isExecuting;

        public static ChangeConfigurationManager Instance { get; } = new ChangeConfigurationManager();

        public bool IsDialogShowingForSecurity { get; set; }

        public void QueueOperation(ReadChangeInConfigurationSetting operation)
        {
            lock (operations)
            {
                // Only pending requests are compared. A type already waiting is dropped, but the
                // request being shown has left the queue, so the same type can be queued again
                // while its prompt is on screen.
                if (!operations.Any(o => o.RequestType == operation.RequestType))
                {
                    operations.Enqueue(operation);
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. Any exception from a prompt is caught, logged,
        /// and the queue goes on, even one thrown before the prompt's task exists.
        /// </summary>
        public async void ExecuteNextOperation()
        {
            ReadChangeInConfigurationSetting operation;
            lock (operations)
            {
                if (isExecuting || operations.Count == 0)
                {
                    return;
                }
                isExecuting = true;
                operation = operations.Dequeue();
            }
            try
            {
                await ExecuteAsync(operation);
            }
            catch (Exception e)
            {
                Logger.Error("Configuration change prompt failed", e);
            }
            finally
            {
                lock (operations)
                {
                    // Cleared before the recursive call below, or that call would see isExecuting
                    // and stop draining the queue.
                    isExecuting = false;
                }
            }
            ExecuteNextOperation();
        }

        private Task ExecuteAsync(ReadChangeInConfigurationSetting operation)
        {
            switch (operation.RequestType)
            {
                case JailbreakProtection:
                    return DiContainer.Default.Resolve<IJailbreakIntimationUi>().ShowAsync();
                case UserAuthentication:
                    return DiContainer.Default.Resolve<IUserAuthenticationIntimationUi>().ShowDialogAsync();
                case LocationWithResponse:
                    // Set before the prompt is shown, and needs a current
                    // OrganizationConnection.Instance.
                    OrganizationConnection.Instance.IsDialogOnOrgConfigChangeShowingForLocWithResponse = true;
                    return DiContainer.Default.Resolve<ISendLocationWithResponseUi>().ShowAsync();
                default:
                    Logger.Warn("Unknown configuration change request: " + operation.RequestType);
                    return Task.CompletedTask;
            }
        }

        // True when the user goes on with user name and password after the certificate sign-in failed.
        public async Task<bool> CreateQueueOperationForUserAuthFailure()
        {
            // Shown directly, outside the queue and its isExecuting check.
            var pressed = await DiContainer.Default.Resolve<IUserAuthenticationIntimationUi>().ShowAuthFailureDialogAsync();
            return pressed == DialogModel.FirstButtonPressed;
        }
    }
}
