/*
 * Tests of the delivery-confirmation plug-in, run against the in-memory FrontHost. Each
 * PluginTests case registers a "Delivery" order type and hands the host to PluginContext. It then
 * creates orders and checks two things: the order's confirmation fields and the host's message
 * log, whose lines start with their kind. Because the queue confirms orders on its own timing, the
 * cases poll with WaitFor instead of reading at once. ExampleTests runs the example program as a
 * separate process and checks what it prints.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using LormeDor.Front.Plugin.DeliverConfirm;
using LormeDor.Front.Plugin.DeliverConfirm.Extension;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Xunit;

namespace DeliverConfirm.Tests
{
    /// <summary>In-process tests, run one at a time as one class: each sets a fresh stand-in host into the static PluginContext.</summary>
    public class PluginTests
    {
        private const string PluginPin = "<plugin-user-pin>";
        private readonly FrontHost host = new FrontHost();

        public PluginTests()
        {
            host.AddOrderType(Guid.NewGuid(), "Delivery");
            PluginContext.Initialize(host, host, host);
        }

        /// <summary>
        /// StartsWith keeps the kinds apart: an "ERROR NOTICE: ..." line is not counted by
        /// Count("NOTICE:").
        /// </summary>
        private int Count(string prefix) => host.Messages.Count(message => message.StartsWith(prefix));

        /// <summary>
        /// Tries up to 150 times, 100 ms apart, so it gives up after about 15 s. It returns quietly
        /// on timeout, so the assertion after it reports the failure.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 150 && !condition(); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void QueuedDeliveryIsConfirmedAfterOnePass()
        {
            host.AddUser(PluginPin);
            var order = host.CreateDeliveryOrder(101, "Delivery");
            new EditSessionQueue().Enqueue(order);

            WaitFor(() => Count("NOTICE:") > 0);
            Assert.True(order.IsConfirmed);
            Assert.InRange(order.ConfirmTime.Value, DateTime.Now.AddSeconds(-5), DateTime.Now);
            // Exactly one notice shows the order was confirmed in one submission and not again on
            // a later pass.
            Assert.Equal(1, Count("NOTICE:"));
        }

        [Fact]
        public void DeliveryHeldElsewhereIsConfirmedOnALaterPass()
        {
            host.AddUser(PluginPin);
            var order = host.CreateDeliveryOrder(102, "Delivery");
            // While held, the host's SubmitChanges throws EntityAlreadyInUseException, so the
            // first attempt must end in an error notice and leave the order unconfirmed.
            host.Hold(order.Id);
            new EditSessionQueue().Enqueue(order);

            WaitFor(() => Count("ERROR NOTICE:") > 0);
            Assert.False(order.IsConfirmed);
            host.Release(order.Id);
            WaitFor(() => order.IsConfirmed);
            Assert.True(order.IsConfirmed);
        }

        [Fact]
        public void FailedSignInShowsErrorAndDropsDelivery()
        {
            // The user is registered under another pin, so signing in with the plug-in's pin
            // throws AuthenticationException.
            host.AddUser("another pin");
            var order = host.CreateDeliveryOrder(103, "Delivery");
            new EditSessionQueue().Enqueue(order);

            WaitFor(() => Count("ERROR NOTICE:") > 0);
            // Waits well past the first error so that any retry of the dropped order would add a
            // second error notice.
            Thread.Sleep(11000);
            Assert.Equal(1, Count("ERROR NOTICE:"));
            Assert.Contains("WARN: Cannot authenticate. Check pin for plugin user.", host.Messages);
            Assert.False(order.IsConfirmed);
        }

        [Fact]
        public void GetCredentialsRejectsNullAndLogsUnknownPin()
        {
            // GetCredentials is an extension method on IOperationService, so it can be called on a
            // null receiver and must reject it itself.
            Assert.Throws<ArgumentNullException>(() => ((IOperationService)null).GetCredentials());
            // No user is registered in this case, so authentication fails; the exception
            // propagates to the caller and a warning is logged.
            Assert.Throws<AuthenticationException>(() => host.GetCredentials());
            Assert.Contains("WARN: Cannot authenticate. Check pin for plugin user.", host.Messages);
        }

        [Fact]
        public void DisposedPluginNoLongerReceivesDeliveries()
        {
            var plugin = new Plugin();
            // CreateDeliveryOrder raises Added synchronously inside the host, so the plug-in's log
            // line can be counted without waiting.
            host.CreateDeliveryOrder(104, "Delivery");
            Assert.Equal(1, Count("INFO: Delivery is created."));

            plugin.Dispose();
            host.CreateDeliveryOrder(105, "Delivery");
            // The count stays at 1 after Dispose, showing the plug-in no longer reacts to Added
            // events.
            Assert.Equal(1, Count("INFO: Delivery is created."));
        }
    }

    public class ExampleTests
    {
        [Fact]
        public void ExampleConfirmsDeliveryAndPickupOnly()
        {
            // Needs mono and the built example in the test output directory.
            var start = new ProcessStartInfo("mono", "DeliverConfirm.Example.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            string output;
            using (var example = Process.Start(start))
            {
                example.StandardInput.Write("101 Delivery\n102 Pickup\n103 DineIn\n");
                // Closing input ends the example's ReadLine loop. ReadToEnd then blocks until the
                // example has slept and printed its results.
                example.StandardInput.Close();
                output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
            }
            // Splits on '\n' and trims '\r' so the checks hold for both line-ending styles.
            var lines = output.Split('\n').Select(line => line.TrimEnd('\r')).ToList();

            Assert.Contains("INFO: CheckOrderTypeDelivery: e60ecae8-80f4-4eee-8bfe-18a32111112e", lines);
            Assert.Contains("INFO: CheckOrderTypePickup: 4479e2ff-ea44-48dc-b1cd-970085162345", lines);
            Assert.Contains("INFO: Plugin has been successfully launched.", lines);
            // The trailing space matches the order number as a separate word, not merely the first
            // digits of a longer number.
            foreach (var number in new[] { "101", "102" })
                Assert.Single(lines, line => line.StartsWith("NOTICE:") && line.Contains(number + " "));
            Assert.Contains(lines, line => line.StartsWith("#101 Delivery: confirmed at "));
            Assert.Contains(lines, line => line.StartsWith("#102 Pickup: confirmed at "));
            Assert.Contains("#103 DineIn: not confirmed", lines);
        }
    }
}
