// Stand-in for the point-of-sale host program: a plain in-memory host behind the plug-in API, so that
// the plug-in can run without the real program. It holds users, order types and delivery orders,
// writes log lines and notices to the console and keeps them in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api
{
    public sealed class OrderType : IOrderType
    {
        public Guid Id { get; internal set; }
        public string Name { get; internal set; }
    }

    public sealed class DeliveryOrder : IDeliveryOrder
    {
        public Guid Id { get; internal set; }
        public int Number { get; internal set; }
        public IOrderType OrderType { get; internal set; }
        public bool IsConfirmed { get; internal set; }
        public DateTime? ConfirmTime { get; internal set; }
    }

    public sealed class FrontHost : IOperationService, INotificationService, ILog
    {
        private sealed class User : ICredentials { }

        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly Dictionary<string, OrderType> orderTypes = new Dictionary<string, OrderType>();
        private readonly Dictionary<Guid, DeliveryOrder> orders = new Dictionary<Guid, DeliveryOrder>();
        private readonly HashSet<Guid> held = new HashSet<Guid>();
        private readonly List<string> messages = new List<string>();
        private readonly Subject<EntityChangedEventArgs<IDeliveryOrder>> deliveryOrderChanged = new Subject<EntityChangedEventArgs<IDeliveryOrder>>();

        public IObservable<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged => deliveryOrderChanged;

        /// <summary>Log lines and notices, in the order they were written.</summary>
        public string[] Messages { get { lock (messages) return messages.ToArray(); } }

        public void AddUser(string pin)
        {
            lock (orders) users[pin] = new User();
        }

        public void AddOrderType(Guid id, string name)
        {
            lock (orders) orderTypes[name] = new OrderType { Id = id, Name = name };
        }

        /// <summary>Stores a new delivery order of a known order type and sends Added for it.</summary>
        public DeliveryOrder CreateDeliveryOrder(int number, string orderTypeName)
        {
            lock (orders)
            {
                var order = new DeliveryOrder { Id = Guid.NewGuid(), Number = number, OrderType = orderTypes[orderTypeName] };
                orders.Add(order.Id, order);
                deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(order, EntityEventType.Added));
                return order;
            }
        }

        /// <summary>Holds the order open elsewhere, as another terminal would, until it is released.</summary>
        public void Hold(Guid orderId)
        {
            lock (orders) held.Add(orderId);
        }

        public void Release(Guid orderId)
        {
            lock (orders) held.Remove(orderId);
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            lock (orders)
                return users.TryGetValue(pin, out var user) ? user : throw new AuthenticationException("Unknown pin.");
        }

        public IEditSession CreateEditSession() => new EditSession();

        public IDeliveryOrder GetDeliveryOrderById(Guid id)
        {
            lock (orders) return orders[id];
        }

        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            var changes = ((EditSession)editSession).Changes;
            lock (orders)
            {
                if (!users.ContainsValue(credentials as User))
                    throw new AuthenticationException("Credentials were not issued by this host.");
                if (changes.Any(change => held.Contains(change.Key)))
                    throw new EntityAlreadyInUseException("The order is open elsewhere.");
                foreach (var change in changes)
                    change.Value(orders[change.Key]);
                foreach (var id in changes.Select(change => change.Key).Distinct())
                    deliveryOrderChanged.OnNext(new EntityChangedEventArgs<IDeliveryOrder>(orders[id], EntityEventType.Updated));
            }
        }

        public void AddNotificationMessage(string message, string source) => Write("NOTICE", $"[{source}] {message}");
        public void AddErrorMessage(string message, string source) => Write("ERROR NOTICE", $"[{source}] {message}");
        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message, Exception exception) => Write("ERROR", $"{message} ({exception.GetType().Name})");

        private void Write(string kind, string text)
        {
            var line = $"{kind}: {text}";
            lock (messages)
            {
                messages.Add(line);
                Console.WriteLine(line);
            }
        }
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    /// <summary>Records the changes asked for; the host applies them on SubmitChanges.</summary>
    public sealed class EditSession : IEditSession
    {
        internal readonly List<KeyValuePair<Guid, Action<DeliveryOrder>>> Changes = new List<KeyValuePair<Guid, Action<DeliveryOrder>>>();

        public void SetDeliveryConfirmed(IDeliveryOrder order) => Record(order, stored => stored.IsConfirmed = true);

        public void ChangeDeliveryConfirmTime(DateTime confirmTime, IDeliveryOrder order) => Record(order, stored => stored.ConfirmTime = confirmTime);

        private void Record(IDeliveryOrder order, Action<DeliveryOrder> change) =>
            Changes.Add(new KeyValuePair<Guid, Action<DeliveryOrder>>(order.Id, change));
    }
}
