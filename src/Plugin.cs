/*
 * Connects the plugin to the front API. Construction creates the confirmation queue and subscribes
 * to delivery-order notifications, keeping only Added events. Each new delivery is reloaded, and
 * it is queued only when its order type id matches one of the two configured ids; other types are
 * ignored. Errors during setup or in the handler are logged rather than thrown. Dispose ends the
 * subscription before stopping the queue.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Newtonsoft.Json;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Editors.Stubs;
using LormeDor.Front.Plugin.DeliverConfirm.Extension;
using Configuration = LormeDor.Front.Plugin.DeliverConfirm.Properties.Configuration;

namespace LormeDor.Front.Plugin.DeliverConfirm
{
    /// <summary>
    /// Автоматическое подтверждение доставки
    /// Кассовый модуль
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public sealed class Plugin : IFrontPlugin
    {
        /// <summary>
        /// Holds the notification subscription so Dispose can end it in one call.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;

        private readonly EditSessionQueue _editSessionQueue;

        /// <summary>
        /// Read once from application settings when the plugin is constructed, so a later settings
        /// change does not affect this instance.
        /// </summary>
        private readonly Guid DeliveryType = Configuration.Default.CheckOrderTypeDelivery;
        private readonly Guid PickUpType = Configuration.Default.CheckOrderTypePickup;

        /// <summary>
        /// Подписываемся на создание доставок
        /// </summary>
        public Plugin()
        {
            try
            {
                _editSessionQueue = new EditSessionQueue();

                _subscriptions = new CompositeDisposable();

                // Only Added events pass the filter, so edits to existing deliveries never reach
                // the handler.
                _subscriptions.Add(PluginContext.Notifications.DeliveryOrderChanged
                     .Where(d => d.EventType == EntityEventType.Added)
                     .Subscribe(HandlerDeliveryOrderUpdate));
            }

            catch (Exception ex)
            {
                // A setup failure is only logged; the constructor still completes and logs the
                // configuration below.
                PluginContext.Log.Error(ex.Message, ex);
            }
            PluginContext.Log.Info("Configuration:");
            PluginContext.Log.Info($"CheckOrderTypePickup: {PickUpType}");
            PluginContext.Log.Info($"CheckOrderTypeDelivery: {DeliveryType}");

            PluginContext.Log.Info("Plugin has been successfully launched.");
        }

        /// <summary>
        /// Метод подтверждения доставок при создании.
        /// </summary>
        /// <param name="deliveryEvent">Информация о доставке.</param>
        private void HandlerDeliveryOrderUpdate(EntityChangedEventArgs<IDeliveryOrder> deliveryEvent)
        {
            PluginContext.Log.Info("Delivery is created. Data:");
            PluginContext.Log.Info($"Number:{deliveryEvent.Entity.Number}");
            PluginContext.Log.Info($"Id: {deliveryEvent.Entity.Id}");
            PluginContext.Log.Info($"OrderType.Id: {deliveryEvent.Entity.OrderType.Id}");

            try
            {
                // The type check uses this freshly loaded copy, but the event's entity is what
                // gets queued; TryEditDelivery reloads it by id again before editing.
                var reloadedOrder = PluginContext.Operations.GetDeliveryOrderById(deliveryEvent.Entity.Id);
                // An order whose type id equals neither configured id returns here and is never
                // confirmed.
                if (reloadedOrder.OrderType.Id != PickUpType && reloadedOrder.OrderType.Id != DeliveryType) return;

                _editSessionQueue.Enqueue(deliveryEvent.Entity);

            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }
        }
        public void Dispose()
        {
            // The subscription is disposed first so no new deliveries are enqueued while the queue
            // is stopping.
            _subscriptions.Dispose();
            _editSessionQueue.Dispose();
        }
    }
}
