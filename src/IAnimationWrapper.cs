using System.Collections;

/// <summary>
/// Receives the end of an animation (sent by AnimationWrapper through Ez.Msg).
/// </summary>
public interface IAnimationWrapper
{
    IEnumerable OnAnimationEnd();
}
