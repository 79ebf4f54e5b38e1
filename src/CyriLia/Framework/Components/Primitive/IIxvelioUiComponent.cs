using System;
using System.Collections.Generic;
using Android.Views;
using CyriLia.Framework.Components.Gestures;

namespace CyriLia.Framework.Components.Primitive
{
    /// <summary>
    /// Common contract for native UI components carrying gesture recognizers.
    /// </summary>
    public interface IIxvelioUiComponent
    {
        List<ICoreGestureRecognizer> Gestures { get; }

        /// <summary>
        /// Controls whether the component takes part in user interaction.
        /// </summary>
        bool UserInteraction { get; set; }

        event Action<Android.Views.View> SuperViewUpdated;

        /// <summary>
        /// Raised with the native view once initialization is done.
        /// </summary>
        event Action<Android.Views.View> InitializeListener;

        event Action<Android.Views.View> DimensionUpdated;

        bool Initialized { get; }

        string Name { get; set; }

        void Invalidate();

        /// <summary>
        /// Gets or sets the alpha.
        /// </summary>
        float Alpha { get; set; }

        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        float CornerRadius { get; set; }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        float Scale { get; set; }
    }
}
