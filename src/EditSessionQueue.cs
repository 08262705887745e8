/*
 * Buffers newly created delivery orders and, on a background task, confirms each one through an
 * edit session submitted under the plugin user's credentials. Enqueue may be called from the
 * notification thread while the loop dequeues. Each pass handles only the items present when it
 * starts. An order that fails with EntityAlreadyInUseException is queued again for a later pass,
 * while any other failure is logged and the order is dropped. Dispose cancels the shared token,
 * which ends the loop at its next delay.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using LormeDor.Front.Plugin.DeliverConfirm.Extension;
using Resto.Front.Api.Data.Orders;

namespace LormeDor.Front.Plugin.DeliverConfirm
{
    /// <summary>
    /// Holds delivery orders waiting to be confirmed; a background loop drains it every ten seconds
    /// until it is disposed.
    /// </summary>
    public class EditSessionQueue : IDisposable
    {
        /// <summary>
        /// Shared with the processing loop; cancelling it makes the awaited Task.Delay throw, which
        /// ends the loop task.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        /// <summary>
        /// Concurrent because the event handler enqueues while the background loop dequeues and
        /// re-enqueues.
        /// </summary>
        private readonly ConcurrentQueue<IDeliveryOrder> _queue;

        public void Enqueue(IDeliveryOrder delivery)
        {
            _queue.Enqueue(delivery);
        }

        public EditSessionQueue()
        {
            _queue = new ConcurrentQueue<IDeliveryOrder>();

            // The loop begins as soon as the object is built, so the queue must be assigned before
            // this call.
            StartProcessing();
        }

        private void StartProcessing()
        {
            Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    await Task.Delay(10000, _cancellation.Token);

                    // The count is taken once per pass: with 3 items queued and one put back after
                    // a failure, the pass runs 3 times and the returned item waits for the next
                    // pass.
                    var queueSize = _queue.Count;

                    PluginContext.Log.Info($"Q size: {queueSize} items");
                    for (int i = 0; i < queueSize; i++)
                    {
                        try
                        {
                            if (_queue.TryDequeue(out var deliveryOrder))
                            {
                                PluginContext.Log.Info($"Delivery order was deque:\n{JsonConvert.SerializeObject(deliveryOrder, Formatting.Indented)}");
                                
                                // A false result means the order was in use elsewhere, so it goes
                                // to the back of the queue.
                                if (!TryEditDelivery(deliveryOrder))
                                    _queue.Enqueue(deliveryOrder);
                            }
                            else
                            {
                                PluginContext.Log.Warn($"Can't deque delivery order!");
                            }
                        }
                        catch (Exception e)
                        {
                            // Reached when TryEditDelivery rethrows any failure other than
                            // EntityAlreadyInUseException; the order is not queued again.
                            PluginContext.Log.Error($"Delivery order is dropped: {e.Message}", e);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns true once the confirmation is submitted, and false only for
        /// EntityAlreadyInUseException. Any other exception is rethrown. Every failure first shows
        /// an error message naming the delivery number.
        /// </summary>
        private bool TryEditDelivery(IDeliveryOrder deliveryOrder)
        {
            try
            {
                var pluginUser = PluginContext.Operations.GetCredentials();

                var session = PluginContext.Operations.CreateEditSession();
                
                // Reloads by id so the edit works on the order's current state rather than the
                // copy captured when it was queued.
                deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryOrder.Id);
                
                session.SetDeliveryConfirmed(deliveryOrder);
                // The confirm time is the local clock at processing time, so it lags creation by
                // at least one ten-second delay.
                session.ChangeDeliveryConfirmTime(DateTime.Now, deliveryOrder);
                
                PluginContext.Log.Info("TrySubmit started!");
                // Both edits above are applied together in this single submit, authorized by the
                // plugin user's credentials.
                PluginContext.Operations.SubmitChanges(pluginUser, session);
                PluginContext.Operations.AddNotificationMessage($"Доставка №{deliveryOrder.Number} автоматически подтверждена.", "Plugin.DeliverConfirm");

                PluginContext.Log.Info($"Delivery #{deliveryOrder.Number} is automatically confirmed. DeliveryType: {deliveryOrder.OrderType.Name}");

                return true;
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage($"Не удалось подтвердить автоматически доставку №{deliveryOrder.Number}.", "Plugin.DeliverConfirm");
                PluginContext.Log.Error(e.Message, e);

                if (e is EntityAlreadyInUseException)
                    return false;

                // Passed to the loop, which logs the failure and drops the order.
                throw e;
            }
        }

        public void Dispose()
        {
            _cancellation.Cancel();
        }
    }
}
