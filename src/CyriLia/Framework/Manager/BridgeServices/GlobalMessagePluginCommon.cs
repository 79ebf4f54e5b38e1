/*
 * Relays string messages between instances of this plugin that share a named channel. Subscribe
 * records the instance in a static, process-wide channel table and keeps the command's callback
 * identifier per channel. SendMessage walks the channel's entries and calls ProcessMessage on
 * every other live instance. ProcessMessage then answers that instance's stored callback with the
 * message. Dispose removes the instance from each channel it subscribed to.
 */
using System;
using System.Collections.Generic;
using CyriLia.Framework.Extensions;
using CyriLia.Framework;

namespace CyriLia.Framework.Manager.BridgeServices
{
    using Components.ServicesBridge.Models;

    [InstanceIoC(SpecificType = typeof (IGlobalMessagePluginCommon))]
    public class GlobalMessagePluginCommon : BaseCordovaPlugin, IGlobalMessagePluginCommon
    {
        /// <summary>
        /// Per-instance map from channel name to the callback identifier from the latest Subscribe
        /// on that channel; ProcessMessage replies only on channels present here.
        /// </summary>
        private Dictionary<string, string> Callbacks = new Dictionary<string, string>();

        /// <summary>
        /// Static, so every instance sees the same channel lists; weak references mean a listed
        /// instance can still be garbage-collected, and its entry then yields null.
        /// </summary>
        private static
            Dictionary<string, List<WeakReference<IGlobalMessagePluginCommon>>> Observers = new
                Dictionary<string, List<WeakReference<IGlobalMessagePluginCommon>>>();

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // UnregisterPlugin does not modify Callbacks, so enumerating its keys here is not
            // disturbed.
            Callbacks.Keys.ForEach((channel) => { UnregisterPlugin(channel, this); });
        }

        public void Initialize()
        {
        }

        public void Subscribe(ICDVCommand command)
        {
            try
            {
                var channel = command.Arguments[0];

                RegisterPlugin(channel, this);

                // Removing first lets a repeat Subscribe on the same channel replace the callback,
                // since Dictionary.Add would throw on a duplicate key.
                if (Callbacks.ContainsKey(channel))
                    Callbacks.Remove(channel);

                Callbacks.Add(channel, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                // Reached, for example, when Arguments is empty, because index 0 throws.
                this.ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
        }

        public void Unsubscribe(ICDVCommand command)
        {
            try
            {
                var channel = command.Arguments[0];
                UnregisterPlugin(channel, this);
                this.ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                this.ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
        }

        public void SendMessage(ICDVCommand command)
        {
            try
            {
                var channel = command.Arguments[0];
                var message = command.Arguments[1];

                // If no instance has ever subscribed to the channel, this lookup throws
                // KeyNotFoundException and the catch answers ERROR.
                foreach (var plugin in Observers[channel])
                {
                    IGlobalMessagePluginCommon p = null;
                    plugin.TryGetTarget(out p);

                    // Skips the sender itself and entries whose target has been collected.
                    if (ReferenceEquals(p, this) || p == null)
                        continue;

                    p.ProcessMessage(channel, message);
                }

                this.ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                this.ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
        }

        public void ProcessMessage(string channel, string message)
        {
            // Channels this instance never subscribed to are ignored silently.
            if (!Callbacks.ContainsKey(channel))
                return;

            var callback = Callbacks[channel];

            this.ResponseWithStatusAsString(CDVResponseStatus.OK, callback, message, true);
        }

        private void UnregisterPlugin(string channel, IGlobalMessagePluginCommon plugin)
        {
            if (!Observers.ContainsKey(channel))
                return;

            var list = Observers[channel];

            foreach (var p in list)
            {
                IGlobalMessagePluginCommon item = null;

                p.TryGetTarget(out item);

                if (ReferenceEquals(item, plugin))
                {
                    list.Remove(p);
                    // Leaving the loop right after Remove is required; continuing a foreach over a
                    // modified List throws InvalidOperationException.
                    break;
                }
            }
        }

        private void RegisterPlugin(string channel, IGlobalMessagePluginCommon plugin)
        {
            if (!Observers.ContainsKey(channel))
                Observers.Add(channel, new List<WeakReference<IGlobalMessagePluginCommon>>());

            var list = Observers[channel];

            // Scans the list so an instance subscribing twice to a channel is listed only once.
            var added = false;

            foreach (var p in list)
            {
                IGlobalMessagePluginCommon item = null;

                p.TryGetTarget(out item);

                if (ReferenceEquals(item, plugin))
                {
                    added = true;
                    break;
                }
            }

            if (!added)
                list.Add(new WeakReference<IGlobalMessagePluginCommon>(this));
        }
    }
}
