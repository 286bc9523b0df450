/*
 * Declares a parameterless delegate type that returns nothing, for use as an event handler.
 */
namespace QUALERIO;

public delegate void ReadyEventHandler();
