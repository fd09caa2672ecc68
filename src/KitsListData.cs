using System;
using System.Collections.Generic;

/// <summary>
/// Kits changed since a timestamp, as the server sends them
/// </summary>
[Serializable]
public class KitsListData
{
    public List<KitData> kits;
    public long timestamp;
}

/// <summary>
/// Kits changed since a timestamp, ordered
/// </summary>
public class GetKitsData
{
    public Kit[] kits;
    public long timestamp;
}
