/*
 * Holds the global drawing settings shared by every layer: pen and highlighter size, opacity and
 * hex color, the active RichMode, and whether undo is available. Each setter stores the value and
 * raises OptionsUpdated only when the value differs, so assigning the current value is silent. The
 * Action properties carry the callbacks between the layers and RichAnnotationService. Because they
 * are plain settable properties, assigning one with = replaces handlers added with +=.
 */
using System;
using SkiaSharp;

namespace NorvaNex
{
    public static class RichOptions
    {
        public static int PenSize { 
            get { 
                return penSize; 
            } 
            set {
                if (penSize == value)
                    return;

                penSize = value;
                OptionsUpdated?.Invoke();
            }
        }

        public static int MarkSize { 
            get { 
                return markSize; 
            } 
            set {
                if (markSize == value)
                    return;

                markSize = value;
                OptionsUpdated?.Invoke();
            }
        }

        public static float PenOpcacity { 
            get { 
                return penOpacity; 
            } 
            set {
                if (penOpacity == value)
                    return;

                penOpacity = value;
                OptionsUpdated?.Invoke();
            }
        }

        public static float MarkOpcacity { 
            get { 
                return markOpacity; 
            } 
            set {
                if (markOpacity == value)
                    return;

                markOpacity = value;
                OptionsUpdated?.Invoke();
            }
        }

        public static string PenColorHex { 
            get { 
                return penColorHex; 
            } 
            set {
                if (penColorHex == value)
                    return;

                penColorHex = value;
                OptionsUpdated?.Invoke();
            }
        }

        public static string MarkColorHex { 
            get { 
                return markColorHex; 
            } 
            set {
                if (markColorHex == value)
                    return;

                markColorHex = value;
                OptionsUpdated?.Invoke();
            }
        }

        public static bool BackEnabled { 
            get { return backEnabled; } 
            set {
                if (backEnabled == value)
                    return;

                backEnabled = value;
                OptionsUpdated?.Invoke();
            }
        }

        public static RichMode RichMode { 
            get { return richMode; } 
            set {
                if (richMode == value)
                    return;

                richMode = value;
                OptionsUpdated?.Invoke();
            }
        }


        /// <summary>
        /// Defaults are a 3-unit pen at full opacity and a 3-unit highlighter at half opacity.
        /// RichMode starts as Disabled, so touches draw nothing until a mode is chosen.
        /// </summary>
        static int penSize = 3;
        static int markSize = 3;
        static float penOpacity = 1f;
        static float markOpacity = .5f;
        static string penColorHex = "#d10869";
        static string markColorHex = "#00ff00";
        static bool backEnabled = false;
        static RichMode richMode = RichMode.Disabled;


        public static Action OptionsUpdated { get; set; }
        public static Action CancelLastDraw { get; set; }
        /// <summary>
        /// Raised by LayerComponent.InteractionEnd after each gesture; RichAnnotationService uses
        /// it to refresh BackEnabled.
        /// </summary>
        public static Action PolylineCompleted { get; set; }
    }

}
