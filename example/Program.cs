// Example: plays the point-of-sale host's part on the stand-in host from stubs/Resto.Front.Api.
// Reads "<number> <order type name>" lines from standard input, creates each as a new delivery order,
// waits for one pass of the plug-in's queue and prints what became of each order.
using System;
using System.Collections.Generic;
using System.Threading;
using Resto.Front.Api;

namespace LormeDor.Front.Plugin.DeliverConfirm.Example
{
    internal static class Program
    {
        private static void Main()
        {
            var host = new FrontHost();
            host.AddOrderType(new Guid("e60ecae8-80f4-4eee-8bfe-18a32111112e"), "Delivery");
            host.AddOrderType(new Guid("4479e2ff-ea44-48dc-b1cd-970085162345"), "Pickup");
            host.AddOrderType(new Guid("f9128854-1fcd-4cdc-b907-a258f7eb8c27"), "DineIn");
            host.AddUser("<plugin-user-pin>");
            PluginContext.Initialize(host, host, host);

            var plugin = new Plugin();
            var orders = new List<DeliveryOrder>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 2)
                    orders.Add(host.CreateDeliveryOrder(int.Parse(fields[0]), fields[1]));
            }

            Thread.Sleep(12000);
            foreach (var order in orders)
                Console.WriteLine($"#{order.Number} {order.OrderType.Name}: " +
                    (order.IsConfirmed ? $"confirmed at {order.ConfirmTime:yyyy-MM-dd HH:mm:ss}" : "not confirmed"));
            plugin.Dispose();
        }
    }
}
