using System.Collections;
using UnityEngine.EventSystems;

/// <summary>
/// Receives the end of an animation (sent by AnimationWrapper through Ez.Msg).
/// </summary>
public interface IAnimationWrapper : IEventSystemHandler
{
    IEnumerable OnAnimationEnd();
}
