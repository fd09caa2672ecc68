/// <summary>
/// Names the four value types an analytics parameter may carry.
/// </summary>
public enum AnalyticsParameterType
{
    Bool,
    Int,
    Float,
    String
}
