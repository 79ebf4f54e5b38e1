/*
 * Tracks the live annotation layers and coordinates work across them. It undoes the most recent
 * stroke among all layers, keeps RichOptions.BackEnabled in step with whether any layer has
 * strokes, and saves edited models when a layer leaves. Layers are held by weak reference, so
 * entries whose layer was collected are skipped, and the next Unregister drops them. The
 * constructor publishes the instance container statically for layers to resolve their views
 * through, wires the RichOptions and system-message callbacks, and triggers a config refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using Android.Runtime;
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Cache;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using NorvaNex.Legacy;

namespace NorvaNex
{
    [PreserveAttribute(AllMembers = true)]
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(RichAnnotationService))]
    public class RichAnnotationService
    {
        private IRDPSystemMessage systemMessage;
        private IConfigManager configManager;
        private IRepository repository;
        private IDeviceInfo deviceInfo;

        /// <summary>
        /// Set by the constructor and read by the LayerComponent constructor to resolve its view.
        /// </summary>
        public static IInstanceService InstanceService { get; private set; }
        public static RichAnnotationService Instance = null;

        public List<WeakReference<ILayerComponent>> ActiveComponents { get; set; }
        public static Version ActiveVersion = Version.Version_2;

        public RichAnnotationServiceLegacy Legacy { get; private set; }
        public RichAnnotationService(IRDPSystemMessage systemMessage, IConfigManager configManager, IRepository repository, IInstanceService instanceService, IDeviceInfo deviceInfo)
        {
            this.systemMessage = systemMessage;
            this.configManager = configManager;
            this.repository = repository;
            this.deviceInfo = deviceInfo;

            InstanceService = instanceService;
            ActiveComponents = new List<WeakReference<ILayerComponent>>();
            this.Legacy = new RichAnnotationServiceLegacy();


            RegisterDelegate();
            ConfigUpdated();

            Instance = this;
        }

        private void RegisterDelegate()
        {
            RichOptions.CancelLastDraw += CancelLastDraw;
            RichOptions.PolylineCompleted += VerifyBackStatus;
            systemMessage.NewMessage += SystemMessage_NewMessage;
            systemMessage.Subscribe();
        }


        /// <summary>
        /// BackEnabled becomes true as soon as one live layer has a stroke; it is false if none do
        /// or none are alive.
        /// </summary>
        private void VerifyBackStatus()
        {
            var backEnabled = false;
            foreach (var item in ActiveComponents)
            {
                ILayerComponent layer = null;
                if (item.TryGetTarget(out layer))
                {
                    backEnabled = layer.Polylines?.Count > 0;
                    if (backEnabled)
                        break;
                }
            }
            RichOptions.BackEnabled = backEnabled;
        }


        /// <summary>
        /// Undoes the newest stroke across all layers by comparing the timestamp of each layer's
        /// last stroke. For example, if the layers' last strokes have timestamps 100 and 250, the
        /// stroke at 250 is removed. A maximum of 0 or less means no stroke was found, and nothing
        /// changes.
        /// </summary>
        private void CancelLastDraw()
        {
            var dict = new Dictionary<long, ILayerComponent>();
            var timestamp = 0L;
            foreach (var item in ActiveComponents)
            {
                ILayerComponent layer = null;
                if (item.TryGetTarget(out layer))
                {
                    var poly = layer.Polylines?.LastOrDefault();
                    if (poly != null)
                    {
                        // Two layers whose last strokes share a timestamp keep the later listed.
                        dict[poly.Timestamp] = layer;
                        timestamp = Math.Max(timestamp, poly.Timestamp);
                    }
                }
            }

            if (timestamp <= 0)
                return;

            var lastLayer = dict[timestamp];
            lastLayer.RemoveLastDraw();
            VerifyBackStatus();
        }

        /// <summary>
        /// Adds a layer once, compared by reference, and refreshes BackEnabled because the new
        /// layer may already hold strokes.
        /// </summary>
        public void Register(ILayerComponent component)
        {
            var registered = false;
            foreach (var item in ActiveComponents)
            {
                ILayerComponent layer = null;
                if (item.TryGetTarget(out layer))
                {
                    registered = layer == component;
                    if (registered)
                        break;
                }
            }

            if (registered == true)
                return;

            ActiveComponents.Add(new WeakReference<ILayerComponent>(component));
            VerifyBackStatus();
        }

        /// <summary>
        /// Rebuilds the list without the given layer and without collected entries. If the
        /// departing layer is in edit mode, its strokes are saved into its model and the model
        /// leaves edit mode. All such models are updated in a single repository transaction and
        /// only then synced.
        /// </summary>
        public async void Unregister(ILayerComponent component)
        {
            var aux = new List<WeakReference<ILayerComponent>>();
            var modelsToUpdate = new List<IRichAnnotationModel>();
            foreach (var item in ActiveComponents)
            {
                ILayerComponent layer = null;
                if (item.TryGetTarget(out layer) &&
                    layer != null)
                {
                    if (layer != component)
                    {
                        aux.Add(item);
                    }
                    else
                    {
                        var model = layer.Model;
                        if (model.EditMode == true)
                        {
                            layer.SaveChanges();
                            model.EditMode = false;
                            model.RegisterUpdate();
                            modelsToUpdate.Add(model);
                        }
                    }
                }
            }
            // The list is swapped before the await, so a Register or VerifyBackStatus running
            // meanwhile already sees the layer gone.
            ActiveComponents = aux;
            await repository.InTransaction(transaction =>
            {
                modelsToUpdate.ForEach(m =>
                {
                    m.Update(transaction);
                });
            });

            foreach (var m in modelsToUpdate)
            {
                m.SyncNow();
            }

            VerifyBackStatus();
        }

        #region SystemMessage

        /// <summary>
        /// Only configuration updates are acted on; other message types and objects that are not
        /// messages are ignored.
        /// </summary>
        private void SystemMessage_NewMessage(object obj)
        {
            var message = obj as IRDPSystemMessage;
            if (message == null)
                return;
            switch (message.Type)
            {
                case SystemMessageType.ConfigurationsUpdated:
                    {
                        ConfigUpdated();
                    }
                    break;
            }

        }

        private async void ConfigUpdated()
        {
            await Legacy.UpdateConfig();
        }
        #endregion
    }
}
