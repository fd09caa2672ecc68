/*
 * Groups DOTween tweens on a GameObject so they can be killed, paused or resumed together. Create
 * attaches the component, and Add registers tweeners or sequences. Reset kills and forgets all of
 * them. Pause and Resume act only on tweens that have not completed.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class UniqueAnimations : MonoBehaviour
{
  List<Tween> tweens = new List<Tween>();

  public static UniqueAnimations Create(GameObject gameObject)
  {
    return gameObject.AddComponent<UniqueAnimations>();
  }

  public void Add(Tweener tweener)
  {
    tweens.Add(tweener);
  }

  public void Add(Sequence sequence)
  {
    tweens.Add(sequence);
  }

  public void Reset()
  {
    foreach (Tween tween in tweens)
    {
      // Killing before Clear stops the tweens instead of just dropping their references.
      tween.Kill();
    }

    tweens.Clear();
  }

  public void Pause()
  {
    tweens.ForEach(x =>
    {
      if (!x.IsComplete())
      {
        x.Pause();
      }
    });
  }

  public void Resume()
  {
    tweens.ForEach(x =>
    {
      if (!x.IsComplete())
      {
        x.Play();
      }
    });
  }
}
