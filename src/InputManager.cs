/*
 * Converts NGUI UICamera callbacks for drag, press, click, long press, scroll and keys into
 * InputEventInfo records and broadcasts each one through the single static InputEvent. Awake
 * stores this component as the static Instance and sets its GameObject as UICamera's fallThrough
 * target, so NGUI sends it input that no other object handles. Positions are read from UICamera's
 * current touch at the moment each callback runs. The Escape key is polled in Update and routed
 * separately, through backButtonEvent, to BackButtonPressed subscribers.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.data;
using Newtonsoft.Json;
using UnityEngine;

using gs.log;

namespace Core
{
  /// <summary>
  /// Represents an input event coming from the UI
  /// </summary>
  public class InputManager : MonoBehaviour
  {
    static readonly gs.log.Logger logger = LoggerFactory.GetLogger<InputManager>();

    /// <summary>
    /// Assigned in Awake, so if several instances exist, the one that ran Awake last is kept.
    /// </summary>
    public static InputManager Instance;

    public bool Enabled = true;

    /// <summary>
    /// Delta stays zero except for drag updates and scrolls. Position stays zero for key and scroll
    /// events, and KeyCode stays at its default except for KeyDown.
    /// </summary>
    public class InputEventInfo
    {
      public InputEvents EventType;
      public Vector2 Position;
      public Vector2 Delta;
      public KeyCode KeyCode;

      public InputEventInfo() { }

      public InputEventInfo(InputEvents eventType, Vector2 position, Vector2 delta)
      {
        this.EventType = eventType;
        this.Position = position;
        this.Delta = delta;
      }

      /// <summary>
      /// These factories dereference UICamera.currentTouch, so calling them while it is null
      /// throws.
      /// </summary>
      public static InputEventInfo GetDragBegin()
      {
        return new InputEventInfo() { EventType = InputEvents.DragBegin, Position = UICamera.currentTouch.pos };
      }
      public static InputEventInfo GetDragMove(Vector2 delta)
      {
        return new InputEventInfo() { EventType = InputEvents.DragUpdate, Position = UICamera.currentTouch.pos, Delta = delta };
      }
      public static InputEventInfo GetDragEnd()
      {
        return new InputEventInfo() { EventType = InputEvents.DragEnd, Position = UICamera.currentTouch.pos };
      }
      public static InputEventInfo GetTouchBegin()
      {
        return new InputEventInfo() { EventType = InputEvents.TouchBegin, Position = UICamera.currentTouch.pos };
      }
      public static InputEventInfo GetTouchEnd()
      {
        return new InputEventInfo() { EventType = InputEvents.TouchEnd, Position = UICamera.currentTouch.pos };
      }
      public static InputEventInfo GetClick()
      {
        return new InputEventInfo() { EventType = InputEvents.Clicked, Position = UICamera.currentTouch.pos };
      }
      public static InputEventInfo GetRightClick()
      {
        return new InputEventInfo() { EventType = InputEvents.RightClicked, Position = UICamera.currentTouch.pos };
      }
      public static InputEventInfo GetHold()
      {
        return new InputEventInfo() { EventType = InputEvents.Hold, Position = UICamera.currentTouch.pos };
      }
      public static InputEventInfo GetKeyDown(KeyCode keyCode)
      {
        return new InputEventInfo() { EventType = InputEvents.KeyDown, KeyCode = keyCode };
      }

      /// <summary>
      /// Every field is turned into a string first, giving a compact one-line JSON object for
      /// logging.
      /// </summary>
      public override string ToString()
      {
        return gs.data.JSON.Stringify(new Dictionary<string, object>() {
          {"EventType", EventType.ToString()},
          {"Position", Position.ToString()},
          {"Delta", Delta.ToString()},
          {"KeyCode", KeyCode.ToString()}
        }, Formatting.None);
      }
    }

    public delegate void InputEventHandler(InputEvents inputEvent, InputEventInfo info);

    /// <summary>
    /// Triggers on a dispatched input event
    /// </summary>
    public static event InputEventHandler InputEvent;


    /// <summary>
    /// Holds BackButtonPressed handlers; the event's add and remove accessors forward to it, and
    /// Update invokes it.
    /// </summary>
    private Core.Events.StackDelegate backButtonEvent = new Core.Events.StackDelegate();

    /// <summary>
    /// Oldschool event registration, necessary for loose separation with UI manager
    /// </summary>
    public event EventHandler BackButtonPressed
    {
      add
      {
        backButtonEvent.Register(value);
      }
      remove
      {
        backButtonEvent.Unregister(value);
      }
    }

    public Vector2 LastPosition { get { return UICamera.lastEventPosition; } }

    /// <summary>
    /// How long to hold down (in seconds) for a tooltip to trigger
    /// </summary>
    public float LongPressDuration
    {
      get
      {
        // Falls back to 0 seconds when no UICamera is handling an event.
        if (UICamera.current != null)
        {
          return UICamera.current.tooltipDelay;
        }

        return 0.0f;
      }
    }

    public int CurrentTouchId { get { return UICamera.currentTouchID; } }

    public int ActiveTouchCount { get { return UICamera.activeTouches.Count; } }

    void Awake()
    {
      Instance = this;

      UICamera.fallThrough = gameObject;
    }

    public void OnDragStart()
    {
      DispatchEvent(new InputEventInfo(InputEvents.DragBegin, UICamera.currentTouch.pos, Vector2.zero));
    }

    public void OnDrag(Vector2 delta)
    {
      // Example: two fingers dragging make dragCount 2. The second finger's callback has a touch
      // that differs from activeTouches[0], so only the first finger produces DragUpdate events.
      if (UICamera.activeTouches.Count > 0 && UICamera.dragCount > 1 && UICamera.activeTouches[0] != UICamera.GetTouch(UICamera.currentTouchID))
      {
        // NGUI dispatches a second event to this method for a second touch. I assume it's for handling multiple finger dragging, but we only want to
        // capture 1 touch.
        return;
      }

      DispatchEvent(new InputEventInfo(InputEvents.DragUpdate, UICamera.currentTouch.pos, delta));
    }

    public void OnDragEnd()
    {
      DispatchEvent(new InputEventInfo(InputEvents.DragEnd, UICamera.currentTouch.pos, Vector2.zero));
    }

    public void OnKey(KeyCode keyCode)
    {
      DispatchEvent(InputEventInfo.GetKeyDown(keyCode));
    }

    /// <summary>
    /// Returns true on every frame the key is held; IsKeyDown returns true only on the frame it
    /// goes down. Neither dispatches an event.
    /// </summary>
    public static bool IsKeyPressed(KeyCode keyCode)
    {
      return Input.GetKey(keyCode);
    }

    public static bool IsKeyDown(KeyCode keyCode)
    {
      return Input.GetKeyDown(keyCode);
    }

    public void OnPress(bool isDown)
    {
      DispatchEvent(isDown ? InputEventInfo.GetTouchBegin() : InputEventInfo.GetTouchEnd());
    }

    public void OnClick()
    {
      // Right mouse button
      if (UICamera.currentTouchID == -2)
      {
        DispatchEvent(InputEventInfo.GetRightClick());
      }
      else
      {
        // Any other touch id, whether mouse or finger, is reported as a plain Clicked.
        DispatchEvent(InputEventInfo.GetClick());
      }
    }

    public void OnLongPress()
    {
      DispatchEvent(InputEventInfo.GetHold());
    }

    public void OnScroll(float delta)
    {
      // NGUI gives one scalar, which is copied into both axes, so 0.1 becomes (0.1, 0.1). The
      // position is left at zero.
      DispatchEvent(new InputEventInfo(InputEvents.MouseScroll, Vector2.zero, new Vector2(delta, delta)));
    }

    /// <summary>
    /// Points the current touch's current, pressed and dragged objects at this GameObject, so NGUI
    /// treats it as the target of that touch. If no touch is active, a fresh MouseOrTouch is built
    /// and installed as the current touch.
    /// </summary>
    public void Focus()
    {
      var eve = UICamera.currentTouch;
      if (eve == null)
      {
        eve = new UICamera.MouseOrTouch();
      }

      eve.current = this.gameObject;
      eve.pressed = this.gameObject;
      eve.dragged = this.gameObject;

      UICamera.currentTouch = eve;
    }

    public void DispatchEvent(InputEventInfo inputEventInfo)
    {
      // With no subscribers the event is silently dropped. The type is passed both as the first
      // argument and inside info.
      if (InputEvent != null)
      {
        InputEvent(inputEventInfo.EventType, inputEventInfo);
      }
    }

    void Update()
    {
      // GetKeyDown is true only on the frame the key goes down, so holding Escape invokes the
      // handlers once per press.
      if (Input.GetKeyDown(KeyCode.Escape))
      {
        backButtonEvent.Invoke(this, EventArgs.Empty);
      }
    }
  }
}
