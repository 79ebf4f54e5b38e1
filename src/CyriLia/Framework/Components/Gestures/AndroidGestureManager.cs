/*
 * Arbitrates among gesture recognizers competing for one Android touch sequence. Each recognizer
 * that accepts the touch-down through ShouldBeginTouch joins ActiveGestures and OrderGestures.
 * MoveGlobalTouch, ShouldBegin and ShouldEndGesture then drop or start recognizers, and
 * EndGlobalTouch settles the sequence. Taps and swipes count as discrete and are resolved only
 * after release, and only when the sequence lasted under 200 ms. Pans and pinches start through
 * ShouldBegin. Tap counts carry over between sequences, so a pending multi-tap is held by a timer
 * that the next touch-down cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Android.Views;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Components.Gestures
{
  [LazySingletonIoC]
  public class AndroidGestureManager : IAndroidGestureManager
  {
    /// <summary>
    /// Window in milliseconds from touch-down within which a sequence may still end as a tap or
    /// swipe; also the wait before a pending multi-tap is resolved.
    /// </summary>
    private const int                               discreteGesturePossibleTime = 200;
    private const int                               gapTapMovimentTouch         = 10;
    /// <summary>
    /// Identifies the newest pending multi-tap timer. InitDownEvent sets it to -1 and each new
    /// timer sets a fresh value, so an older timer sees a different value and gives up.
    /// </summary>
    private int                                     timerToken;
    /// <summary>
    /// Set once per sequence; the long-press wait compares its hash to tell whether a new
    /// touch-down happened meanwhile.
    /// </summary>
    private DateTime                                startGesture;
    private DateTime                                lastGesture;
    /// <summary>
    /// Release time of the previous sequence; InitProperties uses it to decide whether taps keep
    /// counting.
    /// </summary>
    private DateTime                                endGesture;
    /// <summary>
    /// Touch-downs counted toward a multi-tap; kept across sequences unless InitProperties resets
    /// it.
    /// </summary>
    private int                                     tapCount;
    /// <summary>
    /// True from the first ShouldBeginTouch of a sequence until EndGlobalTouch; the move and end
    /// handlers ignore calls while it is false.
    /// </summary>
    private bool                                    gestureInitialized;
    private bool                                    discreteGesturesRemoved;
    private bool                                    continuosGesturesRemoved;
    /// <summary>
    /// Set by MoveGlobalTouch; rules out taps and long presses, and is required for swipes.
    /// </summary>
    private bool                                    moved = false;
    /// <summary>
    /// Views in registration order; the last one registered is the one IsLastViewToReceiveTouch
    /// picks.
    /// </summary>
    public  List<View>                              TouchOrder = new List<View>();

    /// <summary>
    /// Active recognizers in the order they accepted the touch; discrete dispatch walks it from the
    /// newest.
    /// </summary>
    private List<ICoreGestureRecognizer>      OrderGestures { get; set; }
    private HashSet<ICoreGestureRecognizer>   ActiveGestures { get; set; }
    /// <summary>
    /// Continuous recognizers whose ShouldBegin succeeded; each gets an end event when the sequence
    /// ends.
    /// </summary>
    private HashSet<ICoreGestureRecognizer>   BeginGestures { get; set; }
    private Dictionary<ICoreGestureRecognizer,
              ICoreGestureTouch>              TouchMap { get; set; }

    public AndroidGestureManager()
    {
      TouchMap            = new Dictionary<ICoreGestureRecognizer, ICoreGestureTouch>();
      OrderGestures       = new List<ICoreGestureRecognizer>();
      ActiveGestures      = new HashSet<ICoreGestureRecognizer>();
      BeginGestures       = new HashSet<ICoreGestureRecognizer>();
      // One slot, so only one end step runs at a time; other code can take it to hold
      // EndGlobalTouch back.
      HoldEndGesture      = new SemaphoreSlim(1);
    }
    public void Dispose() { }
    public bool HasGestureActive()
    {
      return gestureInitialized;
    }

#region Auxiliary
    /// <summary>
    /// Called for every recognizer asked about the same touch-down; only the first call of a
    /// sequence resets state and counts a tap.
    /// </summary>
    private void InitDownEvent()
    {
      //Invoked multiple times. Valid once
      if (!gestureInitialized)
      {
        timerToken         = -1;
        gestureInitialized = true;
        startGesture       = DateTime.Now;
        InitProperties();
        // InitProperties may have reset tapCount to 0 just before, so a fresh count starts at 1.
        tapCount++;
      }
    }

    private void InitProperties()
    {
      discreteGesturesRemoved  = false;
      continuosGesturesRemoved = false;
      moved                    = false;

      // With no tap recognizer left from the previous sequence, or more than 300 ms since it
      // ended, the count starts over.
      if (!ActiveGestures.Any(recognizer => recognizer is ICoreTapGestureRecognizer))
      {
        tapCount = 0;
      }

      if ((DateTime.Now - endGesture).TotalMilliseconds > 300)
      {
        tapCount = 0;
      }
    }

    public void RemoveAllGestures()
    {
      ActiveGestures.Clear();
      OrderGestures.Clear();
    }

    /// <summary>
    /// Records that discrete recognizers were cleared, which MoveGlobalTouch checks later in the
    /// same sequence.
    /// </summary>
    public void RemoveDiscreteGestures()
    {
      var removables = ActiveGestures.Where(recognizer => IsDiscreteGesture(recognizer))
                                     .ToList();
      foreach(var removable in removables)
      {
        ActiveGestures.Remove(removable);
        OrderGestures.Remove(removable);
      }
      discreteGesturesRemoved = true;
    }

    private void RemoveContinuosGestures()
    {
      var removables = ActiveGestures.Where(recognizer => !IsDiscreteGesture(recognizer))
                                     .ToList();
      foreach(var removable in removables)
      {
        ActiveGestures.Remove(removable);
        OrderGestures.Remove(removable);
      }
      continuosGesturesRemoved = true;
    }

    /// <summary>
    /// Removes discrete recognizers already ruled out: taps once the finger moved, swipes while it
    /// has not, and taps needing fewer taps than counted. Example: with tapCount 2 a single-tap
    /// recognizer goes and a double-tap one stays.
    /// </summary>
    private void FilterDiscreteGestures()
    {
      var removables = ActiveGestures.Where(g => 
      {
        if (IsDiscreteGesture(g))
        {
          if (g is ICoreTapGestureRecognizer tapGesture && moved
             || g is ICoreSwipeGestureRecognizer && !moved
             || g is ICoreTapGestureRecognizer && (g as ICoreTapGestureRecognizer).NumberOfTapsRequired < tapCount)
          {
            return true;
          }
        }
        return false;
      }).ToList();
      foreach(var removable in removables)
      {
        ActiveGestures.Remove(removable);
        OrderGestures.Remove(removable);
      }
    }

    /// <summary>
    /// Tap recognizers still needing more touch-downs than counted, which keeps the decision open.
    /// </summary>
    private IEnumerable<ICoreGestureRecognizer> PossiblesTap()
    {
      return ActiveGestures.Where(recognizer => 
      {
        var possibleTap = recognizer as ICoreTapGestureRecognizer;
        if (possibleTap != null && possibleTap.NumberOfTapsRequired > tapCount)
        {
          return true;
        }
        return false;
      }).ToList();
    }

    /// <summary>
    /// Tap recognizers whose required count differs from the current one in either direction.
    /// </summary>
    private List<ICoreGestureRecognizer> ImpossiblesTap()
    {
      return ActiveGestures.Where(recognizer => 
      {
        var possibleTap = recognizer as ICoreTapGestureRecognizer;
        if (possibleTap != null && possibleTap.NumberOfTapsRequired != tapCount)
        {
          return true;
        }
        return false;
      }).ToList();
    }

    
    private void RemoveImpossibleTaps()
    {
      foreach (var impossibleTap in ImpossiblesTap())
      {
       ActiveGestures.Remove(impossibleTap); 
       OrderGestures.Remove(impossibleTap);
      }
    }
    
    /// <summary>
    /// Fires at most one discrete recognizer, preferring the one that accepted the touch last, then
    /// clears all active recognizers. It returns early, leaving them in place, while an unmoved
    /// sequence could still become a longer multi-tap. Example: single- and double-tap after one
    /// tap: the double still needs 2 &gt; 1, so nothing fires yet.
    /// </summary>
    private void DispatchDiscreteGesture()
    {
      if (!moved && PossiblesTap().Any()) 
      {
        return;
      }
      for (var i = OrderGestures.Count - 1; i >= 0; i--)
      {
        var gesture = OrderGestures[i];
        if (IsDiscreteGesture(gesture))
        {
          ICoreGestureRecognizer toDispatch = null;
          // A tap fires only on an exact count match and only if the recognizer agrees to begin.
          if (gesture is ICoreTapGestureRecognizer && 
                   (gesture as ICoreTapGestureRecognizer).NumberOfTapsRequired == tapCount &&
                   gesture.DispatchShouldBegin(gesture.Touch))
          {
            toDispatch = gesture;
          } 

          if (toDispatch == null && gesture is ICoreSwipeGestureRecognizer &&
                   gesture.DispatchShouldBegin(gesture.Touch))
          {
            toDispatch = gesture;
          }

          if (toDispatch != null)
          {
            toDispatch.DispatchAction(gesture.Touch);
            break;
          }
        }
      }
      // With no tap recognizer left, InitProperties restarts the tap count on the next touch-down.
      ActiveGestures.Clear();
      OrderGestures.Clear();
    }
    
    /// <summary>
    /// Pans need a finger count within their minimum and maximum; pinches need two or more fingers.
    /// </summary>
    private bool ExecuteGesture(ICoreGestureRecognizer gesture, ICoreGestureTouch touch)
    {
      if ((gesture is ICorePanGestureRecognizer pan && pan.MinimumNumberOfTouches <= touch.Touches.Count
        && pan.MaximumNumberOfTouches >= touch.Touches.Count)
        || (gesture is ICorePinchGestureRecognizer && touch.Touches.Count > 1))
      {
        if (gesture.DispatchShouldBegin(gesture.Touch))
        {
          return true;
        }
      }
      return false;
    }
#endregion

    /// <summary>
    /// With two or more tap recognizers still active it waits 200 ms and, if no touch-down replaced
    /// its token, keeps only taps matching the count and dispatches. Example: after one tap, single
    /// and double remain; after 200 ms the double (2 ≠ 1) is removed and the single fires.
    /// </summary>
    private async void StartDiscreteTimerIfNecessary()
    {
      var possibleTaps = ActiveGestures.Where(recognizer => 
      {
        if (recognizer is ICoreTapGestureRecognizer)
        {
          return true;
        }

        return false;
      }).ToList();
      timerToken    = DateTime.Now.GetHashCode();
      if (possibleTaps.Count > 1)
      {
        var currentToken = timerToken;
        await Task.Delay(discreteGesturePossibleTime);
        if (timerToken != currentToken)
        {
          return;
        }

        RemoveImpossibleTaps();
        DispatchDiscreteGesture();
      }
    }

    /// <summary>
    /// After MinimumPressDuration milliseconds the long press fires only if the same sequence is
    /// still going, the finger has not moved and it is still active. All other recognizers are
    /// removed first so nothing else fires for this touch.
    /// </summary>
    private async void SetupGesture(ICoreGestureRecognizer gesture)
    {
      if (gesture is ICoreLongPressGestureRecognizer recognizer)
      {
        var duration = recognizer.MinimumPressDuration;
        var currentToken = startGesture.GetHashCode();
        await Task.Delay((int) duration);
        if (startGesture.GetHashCode() != currentToken || moved || !ActiveGestures.Contains(gesture))
        {
          return;
        }
        RemoveAllGestures();
        gesture.DispatchAction(gesture.Touch);
      }
    }

    /// <summary>
    /// A long press may end only after its minimum duration. Otherwise, when the elapsed time and
    /// the gesture kind are both discrete or both continuous the answer is yes; when they differ,
    /// only a gesture that already began may end.
    /// </summary>
    private bool CanEndGesture(ICoreGestureRecognizer gesture)
    {
      if(gesture is ICoreLongPressGestureRecognizer longPress)
      {
        var duration = longPress.MinimumPressDuration;
        return (DateTime.Now - startGesture).TotalMilliseconds >= duration;
      }

      var now = DateTime.Now;
      if(IsDiscreteGesture(now) && IsDiscreteGesture(gesture))
      {
        return true;
      }

      if(IsDiscreteGesture(now) || IsDiscreteGesture(gesture))
      {
        return BeginGestures.Contains(gesture);
      }
      return true;
    }

    private bool IsDiscreteGesture(DateTime time)
    {
      return (time - startGesture).TotalMilliseconds < discreteGesturePossibleTime;
    }

		private bool IsDiscreteGesture(ICoreGestureRecognizer gesture)
		{
			return gesture is ICoreTapGestureRecognizer || gesture is ICoreSwipeGestureRecognizer;
		}

    /// <summary>
    /// Already-active recognizers are accepted again without asking, which is how a second tap
    /// reuses the recognizers kept from the first.
    /// </summary>
    public bool ShouldBeginTouch(ICoreGestureRecognizer gesture, ICoreGestureTouch touch)
    {
      InitDownEvent();

      if (ActiveGestures.Contains(gesture))
      {
        return true;
      }

      bool shouldReceiveTouch = gesture.DispatchShouldReceiveTouch(touch);
      if (shouldReceiveTouch)
      {
        ActiveGestures.Add(gesture);
        OrderGestures.Add(gesture);
        SetupGesture(gesture);
      }

      return shouldReceiveTouch;
    }

    /// <summary>
    /// Only active continuous recognizers can start here. If the finger count and the recognizer's
    /// own check pass, it is marked begun and its action fires; otherwise it is dropped from every
    /// set and sent an end event.
    /// </summary>
    public bool ShouldBegin(ICoreGestureRecognizer gesture, ICoreGestureTouch touch)
    {
      if(gesture == null)
      {
        return false;
      }

      if (!ActiveGestures.Contains(gesture) ||
         IsDiscreteGesture(gesture))
      {
        return false;
      }
      
			if(ExecuteGesture(gesture, touch))
			{
				if (!BeginGestures.Contains(gesture))
				{
					BeginGestures.Add(gesture);
				}
				
				gesture.DispatchAction(touch);
				return true;
			} 
			
      ActiveGestures.Remove(gesture);
      BeginGestures.Remove(gesture);
      OrderGestures.Remove(gesture);
      gesture.DispatchEndGesture(touch);
      return false;
    }

    /// <summary>
    /// Continuous recognizers that never began get no end event. When CanEndGesture refuses, the
    /// recognizer leaves the active sets instead of ending.
    /// </summary>
    public bool ShouldEndGesture(ICoreGestureRecognizer gesture, ICoreGestureTouch touch)
    {
      if (gesture == null || 
      (!IsDiscreteGesture(gesture) && !BeginGestures.Contains(gesture)))
      {
        return false;
      }

      bool shouldBegin = true;
      if (!CanEndGesture(gesture))
      {
        ActiveGestures.Remove(gesture);
        OrderGestures.Remove(gesture);
        shouldBegin = false;
      }
      
      if (shouldBegin)
      {
        gesture.DispatchEndGesture(touch);
      }
      return shouldBegin;
    }

    public void InvalidateGesture(ICoreGestureRecognizer gesture)
    {
      if(gesture == null)
      {
        return;
      }
      if (ActiveGestures.Contains(gesture))
      {
        ActiveGestures.Remove(gesture);
        OrderGestures.Remove(gesture);
      }
    }

    /// <summary>
    /// Only reports whether the recognizer is still in play; no state changes.
    /// </summary>
    public bool GestureMoved(ICoreGestureRecognizer gesture, ICoreGestureTouch touch)
    {
      return ActiveGestures.Contains(gesture);
    }

    public void StartGlobalTouch()
    {
      TouchOrder.Clear();
    }

    /// <summary>
    /// Continuous recognizers are always dropped here. Discrete ones are resolved when the sequence
    /// lasted under 200 ms, else discarded. endGesture is stamped before waiting on the semaphore,
    /// so the tap window counts from the release.
    /// </summary>
    public async void EndGlobalTouch()
    {
      if (!gestureInitialized)
      {
        return;
      }

      endGesture = DateTime.Now;
      await HoldEndGesture.WaitAsync();
      // Cleared first so the next touch-down starts a new sequence.
      gestureInitialized = false;
      RemoveContinuosGestures();
      if (IsDiscreteGesture(endGesture))
      {
        FilterDiscreteGestures();
        DispatchDiscreteGesture();
        StartDiscreteTimerIfNecessary();
      } 
      else
      {
        RemoveDiscreteGestures();
      }

      // Each begun continuous recognizer gets an end event with no touch.
      foreach(var gesture in BeginGestures)
      {
        gesture.DispatchEndGesture(null);
      }
      BeginGestures.Clear();
      HoldEndGesture.Release();

    }

    /// <summary>
    /// Within the discrete window a move rules out taps. Past it, discrete recognizers are cleared
    /// again only if they were already cleared in this sequence.
    /// </summary>
    public void MoveGlobalTouch()
    {
      if (!gestureInitialized)
      {
        return;
      }
      moved       = true;
      lastGesture = DateTime.Now;
      if (IsDiscreteGesture(lastGesture))
      {
        FilterDiscreteGestures();
      }
      else if(discreteGesturesRemoved)
      {
        RemoveDiscreteGestures();
      }
    }

		public void RegisterOnTouch(View view)
		{
			if (!TouchOrder.Contains (view)) 
			{
				TouchOrder.Add (view);
			}
		}

		public void UnregisterOnTouch(View view)
		{
			if (TouchOrder.Contains (view)) {
				TouchOrder.Remove (view); 
			}
		}

		/// <summary>
		/// With no views registered it returns true only for a null view.
		/// </summary>
		public bool IsLastViewToReceiveTouch(View view)
		{
			return TouchOrder.LastOrDefault () == view;
		}

    public bool HasActiveGestures { get { return ActiveGestures.Count > 0; } }

    public SemaphoreSlim HoldEndGesture { get; set; }
	}
}
