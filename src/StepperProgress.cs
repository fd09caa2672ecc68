using UnityEngine;

/// <summary>
/// The stars of a ranking row (drawn by the scene; nothing sets it from code).
/// </summary>
public class StepperProgress : MonoBehaviour
{
}
