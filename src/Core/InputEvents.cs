namespace Core
{
    /// <summary>The kinds of input the InputManager reports to the state machines.</summary>
    public enum InputEvents
    {
        TouchBegin,
        TouchEnd,
        Clicked,
        RightClicked,
        Hold,
        DragBegin,
        Drag,
        DragUpdate,
        DragEnd,
        MouseScroll,
        KeyDown
    }
}
