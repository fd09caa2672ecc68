public static class SuperTiles
{
    /// <summary>
    /// Utility property to determine if the app is in debug mode, defined in the project options
    /// </summary>
    public static bool IsDebug
    {
    	get
    	{
            #if IS_DEBUG
    		return true;
            #else
    		return false;
            #endif
    	}
    }
}
