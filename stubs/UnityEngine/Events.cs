// Stand-in for part of the Unity engine (no rendering, no sound), for running the project's scripts:
// UnityEngine.Events, the callback delegates the scripts declare their events with.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
